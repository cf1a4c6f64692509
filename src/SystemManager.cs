/*
 * Lists the systems installed on a robot controller, marks the running or selected one with an
 * icon, and shows the version and controller-module options of whichever entry the user picks.
 * Install creates the info object, resources and image list, then fills the list unless the
 * controller is a virtual management system. A selection change renders the info text and then
 * raises SelectedSystemChanged. DeleteSystem and ActivateSystem act on the controller, and
 * deletion refills the list through a queued BeginInvoke call. The Controller property creates its
 * own controller when none was given and disposes only one it created itself.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Dcl.SystemInfo;
using DRAVEVIO.Robotics.Tps.Resources;
using System.Text;


namespace DRAVEVIO.Robotics.Tps.Controls
{
  public class SystemManager : TpsControl, ITpsViewSetup, ITpsViewActivation
  {

    #region Private data
    private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView;
    private DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox _textBox;
    private Controller _c;
    private TpsResourceManager _RM;
    private SystemInfoEx _info;
    private ImageList _il;
    /// <summary>
    /// Static, so all instances share it; ShowSystemInfo overwrites it on every display.
    /// </summary>
    private static string _rwVersion;
    private EventHandler SelectedSystemChangedHandler;
    /// <summary>
    /// Set from resources in Install and shown whenever no system is selected or the list is
    /// rebuilt.
    /// </summary>
    private String _defaultText = String.Empty;
    /// <summary>
    /// True only while _c was created by the Controller getter, so a controller handed in through
    /// Init is never disposed here.
    /// </summary>
    private bool _bDisposeC = true;
    #endregion

    #region Protected Methods
    #endregion

    #region Constructors
    public SystemManager()
    {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
    }
    #endregion 

    #region Public methods
    public void Init( Controller c )
    {
      Controller = c;
    }

    #endregion

    #region Public events 
    public event EventHandler SelectedSystemChanged
    {
      add
      {
        // Handlers are combined under a lock on the control so concurrent add and remove calls do
        // not lose each other's updates.
        lock(this)SelectedSystemChangedHandler += value;
      }
      remove
      {
        lock(this)SelectedSystemChangedHandler -= value;
      }
    }
    #endregion

    #region Protected methods 
    protected override void Dispose( bool disposing )
    {
      // The IsDisposed check makes a second Dispose call a no-op.
      if(!IsDisposed)
      {
        try
        {
          if(disposing)
          {
            if(_info != null)
            {
              _info.Dispose();
              _info = null;
            }
            if(_il != null)
            {
              _il.Dispose();
              _il = null;
            }
            // Going through the setter disposes the controller only if this control created it.
            Controller = null;
          }
        }
        finally
        {
          base.Dispose(disposing);
        }
      }
    }
    #endregion

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      _listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
      _textBox = new  DRAVEVIO.Robotics.Tps.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // _listView
      // 
      _listView.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12b;
      _listView.HeaderStyle = ColumnHeaderStyle.Clickable;
      _listView.ItemHeigth = 35;
      _listView.Location = new System.Drawing.Point(4, 3);
      _listView.ShowSelection = true;
      _listView.Size = new System.Drawing.Size(275, 316);
      _listView.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.None;
      _listView.TabIndex = 0;
      _listView.TopItemIndex = 0;
      _listView.View = System.Windows.Forms.View.List;
      _listView.SelectedIndexChanged +=new EventHandler(list_SelectedIndexChanged);
      // 
      // _textBox
      // 
      _textBox.CaretVisible = false;
      _textBox.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
      _textBox.Location = new System.Drawing.Point(283, 8);
      _textBox.Multiline = true;
      _textBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      _textBox.SelectionLength = 0;
      _textBox.SelectionStart = 0;
      _textBox.SelectionVisible = false;
      _textBox.Size = new System.Drawing.Size(355, 308);
      _textBox.TabIndex = 1;
      _textBox.Text = "";
      _textBox.TextAlign = HorizontalAlignment.Left;
      _textBox.WordWrap = true;
      // 
      // SystemManager
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.Controls.Add(_listView);
      this.Controls.Add(_textBox);
      this.Size = new System.Drawing.Size(640, 322);
      this.ResumeLayout(false);
    }
    #endregion
    #region ITpsViewSetup Members
    void DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup.Uninstall()
    {
    }

    bool DRAVEVIO.Robotics.Tps.Taf.ITpsViewSetup.Install(object sender, object data)
    {            
      _info = new SystemInfoEx();
      _RM = new TpsResourceManager();
      // The out parameter refers to the _il field itself, so _il already holds the new list when
      // GetImages hands it to the list view.
      GetImages( out _il );     
      _defaultText = _RM.GetString("SYSTEM_TXT_SELECT");
      _textBox.Text = _defaultText;
      
      if(!IsVirtual())
        ListSystems(null);
      
      return false;
    }
    #endregion

    #region ITpsViewActivation Members
    void DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation.Deactivate()
    {
    }

    void DRAVEVIO.Robotics.Tps.Taf.ITpsViewActivation.Activate()
    {
    }

    #endregion

    #region Private methods and properties
    /// <summary>
    /// GetImages creates the image list used by the system list
    /// </summary>
    void GetImages( out ImageList il )
    {
      Image i1, i2;
      
      i1 = _RM.GetImage("tpu-RobotActive.png");
      i2 = _RM.GetImage("tpu-RobotInactive.png");

      il = new ImageList();

      il.ImageSize = i1.Size;
      il.Images.Add(i1);
      il.Images.Add(i2);

      // Image index 0 is the active icon and 1 the inactive one; ListSystems relies on this order.
      _listView.SmallImageList = _il;
    }

    #region Is virtual
    bool IsVirtual() 
    {
      return Controller.Type == ControllerType.VirtualMgmtSystem;
    }
    #endregion 
    #region list_SelectedIndexChanged
    private void list_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        try
        {
          // SelectedSystem returns an empty string, never null, when nothing is selected, so the
          // length test also covers no selection.
          if(SelectedSystem.Length > 0) 
          {
            ShowSystemInfo(this._listView.SelectedItem.Text);
          }
          else
          {
            _textBox.Text = _defaultText;
          }
        }
        finally
        {
          // The finally block raises the event even when building the info text throws; the outer
          // catch then reports the exception.
          OnSelectedSystemChanged();
        }
      }
      catch(Exception exc)
      {
        ExceptionHelp.HandleException(this, "list_SelectedIndexChanged", exc);
      }
    }

    public  string SelectedSystem
    {
      get
      {
        string sysName = string.Empty;
        if (this._listView.SelectedItem != null)
        {
          sysName = this._listView.SelectedItem.Text;
        }
        return sysName;
      }
    }
    #endregion

    #region DeleteSystem
    public void DeleteSystem(string name)
    {
      try
      {
        if(!string.IsNullOrEmpty(name))
        {
          Controller.DeleteSystem(name);
          // InstalledSystems is read now and passed as the sender, so the queued ListSystemsAsync
          // receives the list as it was just after the delete.
          this.BeginInvoke(new System.EventHandler(ListSystemsAsync), Controller.InstalledSystems, EventArgs.Empty);
        }
      }
      catch(Exception e)
      {
        ExceptionHelp.GenerateException(this, "DeleteSystem", e);
      }
    }
    #endregion

    #region Controller
    Controller Controller
    {
      get
      {
        if(_c == null)
        {
          // The getter creates a controller on first use and marks it as owned so the setter or
          // Dispose will release it.
          _bDisposeC = true;
          _c = new Controller();
        }
        return _c;
      }
      set
      {
        if(_c != null && _bDisposeC)
        {
          _c.Dispose();
          _c = null;
        }
        _bDisposeC = false;
        _c = value;
      }
    }
    #endregion

    #region ListSystemsAsync
    private void ListSystemsAsync(object sender, System.EventArgs args)
    {
      try
      {
        // Any sender that is not a string array is ignored, so no list rebuild happens.
        if(sender is string[])
        {
          ListSystems(sender as string[]);
        }
      }
      catch(Exception e)
      {
        ExceptionHelp.HandleException(this, "ListSystemsAsync", e);
      }
    }
    #endregion

    #region ActivateSystem
    public void ActivateSystem(string name)
    {
      try
      {
        // The wait cursor is reset in finally even if the restart throws, and the exception still
        // reaches the caller.
        Cursor.Current = Cursors.WaitCursor;
        Controller.SelectedSystem = name; 
        Controller.Restart(Controller.RestartModeType.Warm);
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }
    #endregion

    #region OnSelectedSystemChanged
    private void OnSelectedSystemChanged()
    {
      if(SelectedSystemChangedHandler != null)
      {
        try
        {
          // Exceptions from subscribers are caught and reported so one bad handler cannot break
          // list or selection handling.
          SelectedSystemChangedHandler(this, EventArgs.Empty);
        }
        catch(Exception e)
        {
          ExceptionHelp.HandleException(this, "OnSelectedSystemChanged", e);
        }
      }
    }
    #endregion

    #region ListSystems
    private void ListSystems( string[] systems )
    {
      try
      {
        //delete the list
        _listView.Items.Clear();
        //delete the selection
        _textBox.Text = _defaultText;
        // Listeners are notified after clearing, so they see the empty selection before the list
        // is refilled.
        OnSelectedSystemChanged();
        string 
          sysName = Controller.SystemName,
          selSystem = Controller.SelectedSystem;
        // A null argument, as passed from Install, makes the method read the installed systems
        // from the controller.
        if(systems == null)
          systems = Controller.InstalledSystems;
        foreach(string sys in systems)
        {
          DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvi = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem( sys );
          // A system gets the active icon if it is the running system or the controller's selected
          // system; every other system gets the inactive one.
          if (sys != sysName && sys != selSystem)
          {
            lvi.ImageIndex = 1;
          }
          else
          {
            lvi.ImageIndex = 0;
          }
          _listView.Items.Add( lvi );
        }
        _listView.Sort();        
        // After sorting, the item matching the running system is selected and written back as the
        // controller's selected system; if no name matches, nothing is selected.
        foreach(DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvi in _listView.Items)
        {
          if(lvi.Text == sysName)
          {
            Controller.SelectedSystem = sysName;
            _listView.SelectedIndex = lvi.Index;
          }
        }
      }
      catch(Exception e)
      {
        ExceptionHelp.HandleException(this, "ListSystems", e);
      }
    }
    #endregion

    #region ShowSystemInfo
    private void ShowSystemInfo(string system)
    {
      StringBuilder sb = new StringBuilder();
      string
        sep = ":\n     ",
        nl = "\n     ",
        nlnl = "\n\n";
      _info.Name = system;
      // _c is used directly, so this depends on a controller having already been obtained through
      // the Controller property, as happens when the list is filled.
      if(_info.Name == _c.SystemName)
      {
        //If system info is of active system use Controller property VersionName
        _rwVersion = _c.VersionName;
      }
      else
      {
        _rwVersion = string.Format(" {0}.{1}.{2}.{3} {4}",
                        _info.Major,
                        _info.Minor,
                        _info.Revision,
                        _info.SubRevision,
                        _info.BuildTag);
      }
      sb.Append(_RM.GetString("STBINFO_TXT_RW_VERSION"));
      sb.Append(sep);
      sb.Append(_rwVersion);
      sb.Append(nlnl);
      sb.Append(_RM.GetString("STBINFO_TXT_CONTROL_MODULE"));
      sb.Append(sep);
      sb.Append(_RM.GetString("STBINFO_TXT_OPTIONS"));
      sb.Append(sep);
      // Options come only from the first controller module. With no module, the text ends after
      // the options heading.
      Module[] modules = _info.GetInstalledModules( ModuleType.Controller );
      if(modules != null && modules.Length > 0)
      {
        foreach(Option o in modules[0].Options)
        {
          sb.Append(o.Name + nl);
          foreach(Option so in o.SubOptions)
          {
            // Each sub-option follows its parent option, indented with a dash.
            sb.Append("     - " + so.Name + nl);
          }
        }
      }
      _textBox.Text = sb.ToString();
    }
    #endregion

    #endregion //Private methods and properties
  }
}
