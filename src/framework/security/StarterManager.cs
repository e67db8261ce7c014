/*
 * Handles the setup steps around an Arm's key file: reading and validating it into IcodInfo,
 * creating or updating the Arm and its Belmevel from that info, and storing the file's bytes on
 * the Arm. AddNewIcod looks the Arm up by the Belmevel and Arm numbers in IcodInfo, so the Arm
 * must already exist, for example through AddNewArm. The file-reading methods pass AppException
 * through, wrap any other exception in AppException with their own message key, and close the
 * stream in every case.
 */
namespace JalvaTor.Framework.security
{
    using System;
    using System.IO;

    using JalvaTor.Framework.exception;
    using JalvaTor.Framework.manager;
    using JalvaTor.Framework.model;
    using JalvaTor.Framework.service;
    using JalvaTor.Framework.util;
    using JalvaTor.Framework.util.xml.PojoClasses;

    public class StarterManager : IStarterManager
    {
        public IcodInfo LoadIcodFromDisk(string path)
        {
            FileStream fs = null;
            try
            {

                fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                byte[] icod = new byte[fs.Length];
                fs.Read(icod, 0, icod.Length);
                IArmIcodManager aris = new ArmIcodManager();
                // The raw bytes go to ArmIcodManager, which produces the IcodInfo; this method
                // does no parsing itself.
                return aris.ValidateNewIcod(icod);
            }
            catch (AppException ape)
            {
                throw ape;
            }
            catch (Exception e)
            {
                throw new AppException("error_loading_icod_fromdisk", e);
            }
            finally
            {
                if (fs != null) { fs.Close(); }
            }
        }

        public Arm AddNewArm(IcodInfo icod, string version)
        {
            IArmManager am = new ArmManager();
            IBelmevelManager tppm = new BelmevelManager();
            // An existing Belmevel with the key's number is reused; only when none is found is one
            // created, with that number as Idx, the key's name (empty if missing) and the number's
            // text form.
            Belmevel belmevel = tppm.GetBelmevelByNr(icod.belmevelNr);
            if (null == belmevel)
            {
                belmevel = new Belmevel();
                belmevel.Idx = icod.belmevelNr;
                belmevel.Title = string.IsNullOrEmpty(icod.belmevelName) ? "" : icod.belmevelName;
                belmevel.BelmevelNr = icod.belmevelNrStr;
                belmevel = tppm.createModel(belmevel);
            }
            Arm arm = new Arm();
            arm.Idx = icod.armNr;
            arm.Belmevel = belmevel;
            arm.Version = version;
            // The Arm takes its Idx from the key's Arm number and is created under that Belmevel.
            return am.createModel(arm);
        }

        public Arm UpdateArm(Arm arm, IcodInfo icod, string version)
        {
            // A null Arm, or an Arm without a Belmevel, is returned untouched and nothing is
            // saved.
            if (null != arm && null != arm.Belmevel)
            {
                // The stored Belmevel title is overwritten only when the key carries a non-empty
                // name, while the version is always updated.
                if (!string.IsNullOrEmpty(icod.belmevelName))
                {
                    arm.Belmevel.Title = icod.belmevelName;
                    IBelmevelManager tppm = new BelmevelManager();
                    tppm.updateModel(arm.Belmevel);
                }

                arm.Version = version;
                IArmManager am = new ArmManager();
                arm = am.updateModel(arm);
            }
            return arm;
        }

        public ArmIcod AddNewIcod(IcodInfo icod, string path)
        {
            IArmManager am = new ArmManager();

            Arm arm = am.GetArmByBelmevelNrArmNr(icod.belmevelNr, icod.armNr);
            // Fails before opening the file when no Arm matches the key's Belmevel and Arm
            // numbers.
            if (null == arm) { throw new AppSyncException("error_cantfindarmbyicodtppnrarmnr"); }

            FileStream fs = null;
            try
            {

                fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                byte[] icodb = new byte[fs.Length];
                fs.Read(icodb, 0, icodb.Length);

                IArmIcodManager aism = new ArmIcodManager();
                // An Arm holds one ArmIcod: an existing record gets the new bytes and is updated,
                // otherwise a new record linked to the Arm is created.
                if (null != arm.ArmIcod)
                {
                    arm.ArmIcod.Icod = icodb;
                    arm.ArmIcod = aism.updateModel(arm.ArmIcod);
                }
                else
                {
                    ArmIcod ai = new ArmIcod();
                    ai.Icod = icodb;
                    ai.Arm = arm;
                    arm.ArmIcod = aism.createModel(ai);
                }
            }
            catch (AppException ape)
            {
                throw ape;
            }
            catch (Exception e)
            {
                throw new AppException("error_add_newicod", e);
            }
            finally
            {
                if (fs != null) { fs.Close(); }
            }
            return arm.ArmIcod;
        }
    }
}
