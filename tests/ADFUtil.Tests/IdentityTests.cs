using System.Windows.Forms;
using ESRI.ArcGIS.ADF;
using Xunit;

namespace ADFUtil.Tests
{
    public class IdentityTests
    {
        [Fact]
        public void IdentityFormShowsTheIdentityEncrypted()
        {
            // What Program's -i branch builds from "CORP\jsmith;secret".
            Identity id = new Identity("jsmith", "secret", "CORP");
            using (IdentityForm form = new IdentityForm(id.ToString(), "Encrypted Identity"))
            {
                // textBoxIdentity is private, so it is reached by reflection.
                TextBox box = Reflect.Get<TextBox>(typeof(IdentityForm), form, "textBoxIdentity");
                Assert.Equal("Encrypted Identity", form.Text);
                Assert.True(box.ReadOnly);
                Assert.NotEmpty(box.Text);
                // Identity.ToString must carry neither the password nor the user name in plain
                // text, since the form shows that string unchanged.
                Assert.DoesNotContain("secret", box.Text);
                Assert.DoesNotContain("jsmith", box.Text);
            }
        }
    }
}
