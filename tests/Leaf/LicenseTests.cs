/*
 * Loads licence XML with XmlSerializer and checks that DoExtraValidation refuses a Commerical
 * licence and an unknown licence type.
 */
using System.IO;
using System.Xml.Serialization;
using Draretor.DiverOffice.License;
using Draretor.DiverOffice.License.Core;
using Xunit;

namespace Tests.Leaf
{
    public class LicenseTests
    {
        [Fact]
        public void CommercialLicenceFileIsRefused()
        {
            // The Type element must match the enum member name exactly, or XmlSerializer refuses
            // the document.
            string xml = "<DraretorLicense><UID>" + new DraretorLicense().AppName + "</UID><Type>Commerical</Type>"
                + "<EnableDatFileExport>true</EnableDatFileExport></DraretorLicense>";
            var license = (DraretorLicense)new XmlSerializer(typeof(DraretorLicense)).Deserialize(new StringReader(xml));

            Assert.True(license.EnableDatFileExport);
            Assert.Equal(LicenseStatus.WrongLicenseFile, license.DoExtraValidation());
        }

        [Fact]
        public void ExtraValidationRulesByLicenceType()
        {
            // A value that is not a defined member is refused as well.
            var license = new DraretorLicense { Type = (LicenseTypes)99 };
            Assert.Equal(LicenseStatus.WrongLicenseFile, license.DoExtraValidation());
        }
    }
}
