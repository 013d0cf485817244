using System.Windows.Forms;

namespace iiPipeServer
{
    public class WindowsForm
    {
        /// <summary>
        /// Brings the form to the front, restored and activated.
        /// </summary>
        public static void ShowForm(Form form)
        {
            if (form.WindowState == FormWindowState.Minimized)
                form.WindowState = FormWindowState.Normal;
            form.Show();
            form.BringToFront();
            form.Activate();
        }
    }
}
