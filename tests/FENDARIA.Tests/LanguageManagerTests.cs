/*
 * Checks that LanguageManager gives Chinese for a zh culture and English otherwise, and that a new
 * Form6 comes up with its English texts when the UI culture is English.
 */
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using FENDARIA;
using Xunit;

namespace FENDARIA.Tests
{
    public class LanguageManagerTests
    {
        [Fact]
        public void GetString_IsChineseForZhCulturesAndEnglishForOthers()
        {
            LanguageManager.SetLanguage("zh-TW");
            Assert.Equal("提示", LanguageManager.GetString("Message_Notice"));
            LanguageManager.SetLanguage("en-US");
            Assert.Equal("Notice", LanguageManager.GetString("Message_Notice"));
        }

        [Fact]
        public void ApplyLanguageToForm_GivesForm6ItsEnglishTexts()
        {
            // Form6 picks its language while it is built, so the UI culture is set before the
            // constructor runs.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            // The SerialManager is never opened here; the port name is only needed to build it.
            using (var form = new Form6(new SerialManager("/dev/null", 9600)))
            {
                Assert.Equal("4G Settings", form.Text);
                Assert.Equal("4G Settings", Form6Tests.Get<Label>(form, "LabelTitle").Text);
                Assert.Equal("Get", Form6Tests.Get<Button>(form, "buttonGet1").Text);
                // ShowText has no key and keeps its designer text.
                Assert.Equal("—", Form6Tests.Get<Label>(form, "ShowText").Text);
            }
        }
    }
}
