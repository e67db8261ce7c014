/*
 * Supplies the Arm list action: blank Arm models for new rows, the shared ArmManager instance for
 * loading, and a Clear that goes through a separately created ArmManager.
 */
namespace JalvaTor.Framework.action
{
    using JalvaTor.Framework.manager;
    using JalvaTor.Framework.model;

    public class ArmListAction : AbstractModelListAction<Arm>
    {

        public override Arm getNewModel()
        {
            return new Arm();
        }

        protected override IModelManager<Arm> getModelManager()
        {
            return ArmManager.Instance;
        }

        public void Clear()
        {
            IArmManager mgr = new ArmManager();
            mgr.Clear();
        }
    }
}
