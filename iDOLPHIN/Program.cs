/*
 * Runs the Windows Forms message loop on an IDOLPHIN window.
 */
using System;
using System.Windows.Forms;

namespace iDOLPHIN
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new IDOLPHIN());
        }
    }
}
