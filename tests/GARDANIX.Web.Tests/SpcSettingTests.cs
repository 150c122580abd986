/*
 * Checks the SPC setting of an oven and product before and after a save. A profile is imported
 * first, and the oven and product are found by name. GetSPCSpecSetting then returns a setting that
 * has no stored JSON yet but a filled spec list. After AddOrUpdateSPCSetting stores edited values,
 * a fresh SPCDataModel reads back the same minimum, the same first-row XBAR UCL and the same
 * number of rows.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GARDANIX.Web.Models.Business;
using GARDANIXDataBusiness.BusinessLogic;
using Xunit;

namespace GARDANIX.Web.Tests
{
    [Collection("Database")]
    public class SpcSettingTests
    {
        [Fact]
        public async Task SettingOfAnOvenAndProductIsTheSpecListUntilOneIsSaved()
        {
            // The import through ProfileTests creates the oven and the product that the lookups
            // below find by name.
            ProfileTests.Import(ProfileTests.ProfileXml("SPC Oven", 1700001000, 80), "SPC Board", "spc.kic");
            var model = new SPCDataModel();
            var ovenID = new Guid(model.GetOvens().Single(o => o.OvenName == "SPC Oven").OvenID);
            var product = (await model.GetProductByOvenID(ovenID)).Single();
            Assert.Equal("SPC Board", product.ProductName);

            var setting = await model.GetSPCSpecSetting(ovenID, product.ProductID, "admin");
            // A null SPCSpecSettingJson with a non-empty SPCSpecSetting is the state before any
            // save, so the rows can only come from the spec list.
            Assert.Null(setting.SPCSpecSettingJson);
            Assert.NotEmpty(setting.SPCSpecSetting);

            setting.OvenID = ovenID;
            setting.ProductID = product.ProductID;
            setting.Minimum = "25";
            setting.SPCSpecSetting[0].XBARUCL = "10";
            using (var manager = new GARDANIXProfileManagers())
            {
                Assert.True(await manager.AddOrUpdateSPCSetting(setting));
            }

            // A new model, called without the user argument, makes the checks below depend on what
            // was stored rather than on the edited object.
            var saved = await new SPCDataModel().GetSPCSpecSetting(ovenID, product.ProductID);
            Assert.Equal("25", saved.Minimum);
            Assert.Equal("10", saved.SPCSpecSetting[0].XBARUCL);
            Assert.Equal(setting.SPCSpecSetting.Count, saved.SPCSpecSetting.Count);
        }
    }
}
