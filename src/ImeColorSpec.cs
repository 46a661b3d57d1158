using System.Windows.Media;

namespace Effidit
{

/// <summary>
/// An IME (Input Method Editor) color specification with an English and a Chinese name.
/// </summary>
public class ImeColorSpec
{
    /// <summary>
    /// A plain value holder; fields are public and may be changed after construction.
    /// </summary>
    public ImeColorSpec(string en_name, string zh_name, Color background, Color border,
        Color sel_background, Color foreground, Color foreground_ex)
    {
        EnName = en_name;
        ZhName = zh_name;
        Background = background;
        Border = border;
        SelectedBackground = sel_background;
        Foreground = foreground;
        ForegroundEx = foreground_ex;
    }

    public string EnName;
    public string ZhName;
    public Color Background;
    public Color Border;
    public Color SelectedBackground;
    public Color Foreground;
    public Color ForegroundEx;
}

}
