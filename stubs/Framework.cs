// Stand-in for the teach pendant's framework, which is absent here: the controls, the view interfaces
// and the resource manager that the SystemManager view uses. Windows Forms does the real work.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
  public enum SortOrder { None }

  public static class TpsFont
  {
    public static readonly Font Font12b = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
    public static readonly Font Font10b = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
  }

  public class TpsControl : System.Windows.Forms.UserControl
  {
  }

  public class ListViewItem : System.Windows.Forms.ListViewItem
  {
    public ListViewItem( string text ) : base(text)
    {
    }
  }

  public class ListView : System.Windows.Forms.ListView
  {
    public ListView()
    {
      MultiSelect = false;
    }

    public int ItemHeigth { get; set; }
    public new SortOrder Sorting { get; set; }
    public int TopItemIndex { get; set; }

    public bool ShowSelection
    {
      get { return !HideSelection; }
      set { HideSelection = !value; }
    }

    /// <summary>The selected row, or null.</summary>
    public ListViewItem SelectedItem
    {
      get { return SelectedItems.Count > 0 ? (ListViewItem)SelectedItems[0] : null; }
    }

    /// <summary>Selects that row, which raises SelectedIndexChanged.</summary>
    public int SelectedIndex
    {
      set { Items[value].Selected = true; }
    }
  }

  public class TextBox : System.Windows.Forms.TextBox
  {
    public bool CaretVisible { get; set; }
    public bool SelectionVisible { get; set; }
  }
}

namespace DRAVEVIO.Robotics.Tps.Taf
{
  /// <summary>Called by the framework when it installs and removes a view.</summary>
  public interface ITpsViewSetup
  {
    bool Install( object sender, object data );
    void Uninstall();
  }

  /// <summary>Called by the framework when a view is shown and hidden.</summary>
  public interface ITpsViewActivation
  {
    void Activate();
    void Deactivate();
  }
}

namespace DRAVEVIO.Robotics.Tps.Resources
{
  /// <summary>
  /// Reads the folder "resources" beside the running program: strings.txt (key=value lines) and images.
  /// </summary>
  public class TpsResourceManager
  {
    private static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources");
    private readonly Dictionary<string, string> _strings =
      KeyValueFile.Read(Path.Combine(Folder, "strings.txt")).ToDictionary(p => p[0], p => p[1]);

    public string GetString( string key )
    {
      return _strings[key];
    }

    public Image GetImage( string fileName )
    {
      return Image.FromFile(Path.Combine(Folder, fileName));
    }
  }
}
