/*
 * Collects a search text and a replacement text for the open content. Enter in the search box
 * moves to the replacement box. Enter there stores both in ConfigSystem and reports through
 * _CHANGE_DATA whether there is anything to do.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StoriesApplication.GUI.Children
{
    /// <summary>
    /// Interaction logic for fReplaceContent.xaml
    /// </summary>
    public partial class fReplaceContent : Window
    {
        public fReplaceContent()
        {
            InitializeComponent();
            txbSearch.Text = ConfigSystem._SEARCH;
            txbReplace.Text = ConfigSystem._REPLACE;

            txbSearch.Focus();
            txbSearch.CaretIndex = txbSearch.Text.Length;
        }

        private void txbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                txbReplace.Focus();
                txbReplace.CaretIndex = txbReplace.Text.Length;
                e.Handled = true;
            }
        }

        private void txbReplace_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter)
            {
                string search = txbSearch.Text;
                string replace = txbReplace.Text;

                // Non-whitespace text in either box is enough, and the stored values keep their
                // spaces. If both boxes are blank, the old shared values stay and _CHANGE_DATA is
                // false.
                if(search.Trim().Length > 0 || replace.Trim().Length > 0)
                {
                    ConfigSystem._SEARCH = search;
                    ConfigSystem._REPLACE = replace;

                    ConfigSystem._CHANGE_DATA = true;
                }
                else
                {
                    ConfigSystem._CHANGE_DATA = false;
                }

                this.Close();
                e.Handled = true;
            }
        }
    }
}
