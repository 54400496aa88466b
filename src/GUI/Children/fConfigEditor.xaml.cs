/*
 * Edits the editor layout settings held in ConfigSystem: autosave interval, editor size, the
 * resize and scrollbar switches, and the margin and padding for each side. The constructor copies
 * the current values into the controls. Ctrl+S and Ctrl+W both write every control back and set
 * _CHANGE_DATA, so closing by keyboard always applies the edits. The window does not call
 * SaveConfig itself.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    public partial class fConfigEditor : Window
    {
        public fConfigEditor()
        {
            InitializeComponent();

            txbTimeSave.Text = ConfigSystem._EDITOR_TIMESAVE.ToString();
            txbEditorHeight.Text = ConfigSystem._EDITOR_HEIGHT.ToString();
            txbEditorWidth.Text = ConfigSystem._EDITOR_WIDTH.ToString();
            // The switches are turned on only for a value of 1; any other value leaves them as
            // declared.
            if (ConfigSystem._RESIZE_FORM == 1) sResizeMode.IsChecked = true;
            if (ConfigSystem._IS_SCROLL == 1) sShowScrollbar.IsChecked = true;
            mLeft.Text = ConfigSystem._MLEFT.ToString();
            mTop.Text = ConfigSystem._MTOP.ToString();
            mRight.Text = ConfigSystem._MRIGHT.ToString();
            mBottom.Text = ConfigSystem._MBOTTOM.ToString();
            pLeft.Text = ConfigSystem._PLEFT.ToString();
            pTop.Text = ConfigSystem._PTOP.ToString();
            pRight.Text = ConfigSystem._PRIGHT.ToString();
            pBottom.Text = ConfigSystem._PBOTTOM.ToString();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // W and S are treated the same; both save.
            if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && ((e.Key == Key.W) || (e.Key == Key.S)))
            {
                // Passes 0 as the fallback for text that does not convert.
                ConfigSystem._EDITOR_HEIGHT = ConfigSystem.ConvertStringToInt(txbEditorHeight.Text, 0);
                ConfigSystem._EDITOR_WIDTH = ConfigSystem.ConvertStringToInt(txbEditorWidth.Text, 0);
                ConfigSystem._MLEFT = ConfigSystem.ConvertStringToInt(mLeft.Text, 0);
                ConfigSystem._MTOP = ConfigSystem.ConvertStringToInt(mTop.Text, 0);
                ConfigSystem._MRIGHT = ConfigSystem.ConvertStringToInt(mRight.Text, 0);
                ConfigSystem._MBOTTOM = ConfigSystem.ConvertStringToInt(mBottom.Text, 0);
                ConfigSystem._PLEFT = ConfigSystem.ConvertStringToInt(pLeft.Text, 0);
                ConfigSystem._PTOP = ConfigSystem.ConvertStringToInt(pTop.Text, 0);
                ConfigSystem._PRIGHT = ConfigSystem.ConvertStringToInt(pRight.Text, 0);
                ConfigSystem._PBOTTOM = ConfigSystem.ConvertStringToInt(pBottom.Text, 0);
                // Built from the raw box text rather than the converted numbers, in left, top,
                // right, bottom order. Boxes holding 10, 5, 10 and 5 give "10 5 10 5". Text that
                // does not convert is stored as 0 in the separate fields but appears verbatim
                // here.
                ConfigSystem._EDITOR_MARGIN = mLeft.Text + " " + mTop.Text + " " + mRight.Text + " " + mBottom.Text;
                ConfigSystem._EDITOR_PADDING = pLeft.Text + " " + pTop.Text + " " + pRight.Text + " " + pBottom.Text;
                // IsChecked is a nullable bool, so null and false both map to 0.
                ConfigSystem._RESIZE_FORM = sResizeMode.IsChecked == true ? 1 : 0;
                ConfigSystem._IS_SCROLL = sShowScrollbar.IsChecked == true ? 1 : 0;
                ConfigSystem._EDITOR_TIMESAVE = ConfigSystem.ConvertStringToInt(txbTimeSave.Text, 0);

                ConfigSystem._CHANGE_DATA = true;
                Close();
            }
        }
    }
}
