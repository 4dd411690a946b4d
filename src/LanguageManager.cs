/*
 * Looks up strings from one resource set in a culture held in static state, and writes them into a
 * form and all its nested controls. The culture is shared by every caller, so SetLanguage has to
 * run before ApplyLanguageToForm for the choice to show. Until then the invariant culture falls
 * back to the neutral resources.
 */
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

namespace FENDARIA
{
    /// <summary>
    /// 多语言管理：字符串在 Resources/Strings.resx（英文）和 Strings.zh.resx（中文）中。
    /// 以 zh 开头的语言用中文，其他用英文。窗体的键为"窗体名"，控件的键为"窗体名_控件名"。
    /// </summary>
    public static class LanguageManager
    {
        private static readonly ResourceManager _resources = new ResourceManager("FENDARIA.Resources.Strings", typeof(LanguageManager).Assembly);
        private static CultureInfo _culture = CultureInfo.InvariantCulture;

        public static void SetLanguage(string cultureName)
        {
            // Any name starting with zh, such as zh-TW or zh-CN, maps to the one zh culture; null
            // or any other name gives the invariant culture.
            _culture = cultureName != null && cultureName.StartsWith("zh") ? new CultureInfo("zh") : CultureInfo.InvariantCulture;
        }

        // 没有该键时返回 null
        public static string GetString(string key)
        {
            return _resources.GetString(key, _culture);
        }

        public static void ApplyLanguageToForm(Form form)
        {
            string text = GetString(form.Name);
            if (text != null) form.Text = text;
            ApplyLanguageToControls(form.Name, form.Controls);
        }

        private static void ApplyLanguageToControls(string formName, Control.ControlCollection controls)
        {
            foreach (Control control in controls)
            {
                // 没有对应键的控件保留设计器文字
                string text = GetString(formName + "_" + control.Name);
                if (text != null) control.Text = text;
                // Recurses so controls inside panels and group boxes are reached too; the key
                // always uses the form's name, never the parent control's.
                ApplyLanguageToControls(formName, control.Controls);
            }
        }
    }
}
