/*
 * The study viewer program: configures log4net from the program's config file, opens the study
 * file named on the command line in the main form, with the 3-D view on, and runs it; with -server <address> <study name>
 * it opens a study that the study server at that address holds.
 */
using System;
using System.Windows.Forms;
using DICOMLib;
using Quavinia.MelsaTia.StudyViewer.Model;

namespace Quavinia.MelsaTia.StudyViewer.Start
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure();
            Application.EnableVisualStyles();
            ViewerForm form = new ViewerForm();
            form.StudyView.Display3D = true;
            if (args.Length > 0)
            {
                form.Show();
                bool remote = args.Length > 2 && args[0] == "-server";
                string name = remote ? args[2] : args[0];
                OpenStudyResult result = remote ? form.OpenRemoteStudy(args[1], name) : form.OpenStudy(name);
                if (result != OpenStudyResult.Success)
                {
                    MessageBox.Show("The study " + name + " could not be opened: " + result, form.Text);
                    return 1;
                }
            }
            Application.Run(form);
            return 0;
        }
    }
}
