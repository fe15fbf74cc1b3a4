using System.Windows.Forms;

namespace iDOLPHIN
{
    /// <summary>
    /// The DICOM dialog. BDICOM is disabled in the designer and nothing enables it, so this is
    /// only a titled window.
    /// </summary>
    public class DICOMForm : Form
    {
        public DICOMForm()
        {
            Text = "DICOM";
        }
    }
}
