using System.Linq;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using Xunit;

namespace JalvaTor.Framework.Tests
{
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            Db.Reset();
        }

        [Fact]
        public void ArmManagerFindsRegisteredArm()
        {
            var arm = Db.RegisteredArm(12, 34, System.DateTime.Today.AddYears(1));
            var found = ArmManager.Instance.GetArmByBelmevelNrArmNr(12, 34);
            Assert.Equal(arm.Id, found.Id);
            Assert.NotNull(found.ArmIcod);
            Assert.Null(found.ArmIcod.IcodInfo);
            ArmManager.Instance.LoadArmSettings(found);
            Assert.Equal(34, found.ArmIcod.IcodInfo.armNr);
        }
    }
}
