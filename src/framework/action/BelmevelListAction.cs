/*
 * Supplies the Belmevel list action: blank Belmevel models for new rows and the shared
 * BelmevelManager instance for loading.
 */
namespace JalvaTor.Framework.action
{
    using JalvaTor.Framework.manager;
    using JalvaTor.Framework.model;
    using JalvaTor.Framework.util;

    using log4net;

    public class BelmevelListAction : AbstractModelListAction<Belmevel>
    {
        public override Belmevel getNewModel()
        {
            return new Belmevel();
        }

        protected override IModelManager<Belmevel> getModelManager()
        {
            return BelmevelManager.Instance;
        }


        public void Clear()
        {
            // Clear uses a freshly created BelmevelManager, not the shared Instance returned by
            // getModelManager.
            IBelmevelManager mgr = new BelmevelManager();
            mgr.Clear();
        }
    }
}
