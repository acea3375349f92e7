// Stand-in for the main program that the updater serves (the demo server's Application/EntryPoint, MainApp.exe).
// It only shows a window that says what it is, so that the install window's start button can be seen to work.
using System.Windows.Forms;

static class MainApp
{
    static void Main()
    {
        Form form = new Form() { Text = "MainApp", Width = 400, Height = 150 };
        form.Controls.Add(new Label() { Text = "主程序的替身 (stand-in for the main program)", Dock = DockStyle.Fill });
        Application.Run(form);
    }
}
