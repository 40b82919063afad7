using System;
using System.Windows.Forms;

namespace GDAL_Driver_Configuration_Utility
{
    /// <summary>
    /// The window shown to users who are not administrators; OK hands over to the MainController.
    /// </summary>
    public partial class MainView : Form
    {
        private readonly MainController controller = new MainController();

        public MainView()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (controller.HandleOkButton())
            {
                MessageBox.Show(this, "The GDAL driver was configured.");
                Close();
            }
            else
            {
                MessageBox.Show(this, "GDAL driver configuration failed.");
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
