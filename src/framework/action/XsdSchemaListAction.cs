/*
 * Supplies the XsdSchema list action: blank XsdSchema models for new rows and the shared
 * XsdSchemaManager instance for loading.
 */
namespace JalvaTor.Framework.action {
	using JalvaTor.Framework.manager;
	using JalvaTor.Framework.model;
	
    public class XsdSchemaListAction : AbstractModelListAction<XsdSchema>{
        public override XsdSchema getNewModel() {
            return new XsdSchema();
        }

        protected override IModelManager<XsdSchema> getModelManager() {
            return XsdSchemaManager.Instance;
        }
    }
}
