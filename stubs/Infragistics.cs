// Stand-in for the Infragistics WinForms controls the designers use (a commercial library that
// cannot be had here). Each type derives from the nearest WinForms control; only the members
// the program calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win
{
    public enum DefaultableBoolean
    {
        Default,
        True,
        False
    }

    public enum UIElementButtonStyle
    {
        Default
    }

    public enum Office2010ColorScheme
    {
        Blue,
        Silver,
        Black
    }

    public static class Office2010ColorTable
    {
        public static Office2010ColorScheme ColorScheme { get; set; }
    }

    /// <summary>
    /// Colours and alignment that a control takes over when the appearance is assigned.
    /// </summary>
    public class Appearance
    {
        public Color ForeColor { get; set; }
        public string TextHAlignAsString { get; set; }
        public string TextVAlignAsString { get; set; }

        internal ContentAlignment Align(ContentAlignment current)
        {
            int h = TextHAlignAsString == "Center" ? 1 : TextHAlignAsString == "Right" ? 2 : 0;
            int v = TextVAlignAsString == "Middle" ? 1 : TextVAlignAsString == "Bottom" ? 2 : 0;
            return (ContentAlignment)((1 << h) << (4 * v));
        }
    }
}

namespace Infragistics.Win.Misc
{
    public class UltraLabel : Label
    {
        private Appearance m_appearance;

        public Appearance Appearance
        {
            get { return m_appearance; }
            set
            {
                m_appearance = value;
                ForeColor = value.ForeColor;
                TextAlign = value.Align(TextAlign);
            }
        }

        public new Size Padding
        {
            get { return new Size(base.Padding.Left, base.Padding.Top); }
            set { base.Padding = new Padding(value.Width, value.Height, value.Width, value.Height); }
        }
    }

    public class UltraPanel : Panel
    {
        public Control ClientArea
        {
            // Returns the panel itself, whereas the Infragistics UltraPanel keeps its child
            // controls in a separate client-area control.
            get { return this; }
        }
    }

    public class UltraButton : Button
    {
    }

    public class UltraGroupBox : GroupBox, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace Infragistics.Win.UltraWinEditors
{
    public class UltraTextEditor : TextBox, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class UltraCheckEditor : CheckBox, ISupportInitialize
    {
        public UIElementButtonStyle ButtonStyle { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class UltraNumericEditor : NumericUpDown
    {
        public object MaxValue
        {
            get { return Maximum; }
            set { Maximum = Convert.ToDecimal(value); }
        }

        public object MinValue
        {
            get { return Minimum; }
            set { Minimum = Convert.ToDecimal(value); }
        }

        public bool Nullable { get; set; }
        public char PromptChar { get; set; }

        public Appearance Appearance
        {
            // This setter is write-only and takes only the horizontal alignment, while
            // Infragistics editors expose a readable Appearance that also carries colours.
            set { TextAlign = value.TextHAlignAsString == "Right" ? HorizontalAlignment.Right : HorizontalAlignment.Left; }
        }
    }
}

namespace Infragistics.Win.UltraWinTabControl
{
    public enum UltraTabControlStyle
    {
        Default
    }

    public class UltraTab
    {
        public string Key { get; set; }
        public string Text { get; set; }
        public UltraTabPageControl TabPage { get; set; }
    }

    public class UltraTabPageControl : TabPage
    {
    }

    public class UltraTabSharedControlsPage : TabPage
    {
    }

    public class UltraTabsCollection
    {
        private readonly UltraTabControl m_owner;

        internal UltraTabsCollection(UltraTabControl owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Shows the tabs in the given order, each with its text.
        /// </summary>
        public void AddRange(UltraTab[] tabs)
        {
            foreach (UltraTab tab in tabs)
            {
                tab.TabPage.Text = tab.Text;
                m_owner.TabPages.Remove(tab.TabPage);
                m_owner.TabPages.Add(tab.TabPage);
            }
        }
    }

    public class UltraTabControl : TabControl, ISupportInitialize
    {
        private UltraTabSharedControlsPage m_sharedControlsPage;

        public UltraTabControl()
        {
            Tabs = new UltraTabsCollection(this);
        }

        public UltraTabsCollection Tabs { get; private set; }
        public UltraTabControlStyle Style { get; set; }
        public DefaultableBoolean UseOsThemes { get; set; }

        /// <summary>
        /// The page whose controls all tabs share; it is not shown as a tab of its own.
        /// </summary>
        public UltraTabSharedControlsPage SharedControlsPage
        {
            get { return m_sharedControlsPage; }
            set
            {
                m_sharedControlsPage = value;
                // Removing the page means its controls are not shown at all, whereas Infragistics
                // shows the shared page's controls on every tab.
                TabPages.Remove(value);
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
