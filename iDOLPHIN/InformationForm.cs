using System.Windows.Forms;

namespace iDOLPHIN
{
    /// <summary>
    /// The information dialog. BInformation is disabled in the designer and nothing enables it,
    /// so this is only a titled window.
    /// </summary>
    public class InformationForm : Form
    {
        public InformationForm()
        {
            Text = "Information";
        }
    }
}
