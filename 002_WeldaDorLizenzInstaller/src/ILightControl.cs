using WeldaDor.Lizenz.Installer;
using System.Windows.Forms;

namespace WeldaDor.SetupKernel
{
    /// <summary>
    /// A control that shows a traffic light picture and a text of components; DFControlUtils fills
    /// it.
    /// </summary>
    public interface ILightControl
    {
        PictureBox PictureBox { get; }
        Label LabelComponent { get; }
        DFSetup.Light Light { get; set; }
    }
}
