/*
 * Keeps a series of samples twice, in two lists that share indices: once as raw data coordinates
 * and once as pixel positions for the current Size. Adding and removing touch both lists together,
 * and OnResize rebuilds the pixel list from the raw one. The axis range drives the mapping in
 * Convert, but changing it does not remap stored points; only a later OnResize does. Items raises
 * a change notice only through OnResize or UpdateItems, so AddItem alone does not signal new
 * points.
 */
using System.Collections.Generic;
using System.Windows;

namespace FensaRel.QCPR
{
  /// <summary>
  /// Holds one sample: X and Y, in data units or in pixels depending on which list holds it, plus a
  /// hand-position flag carried unchanged through remapping.
  /// </summary>
  public class DepthItem
  {
    public double X, Y;
    public bool correctHandPos;

    public DepthItem(double x, double y,bool h)
    {
      X = x;
      Y = y;
      correctHandPos = h;
    }
  }

  public class GraphViewModel : Base_VM
  {
    public enum LabelLocationEnum
    {
      Hidden = 0,
      Left = 1,
      Right = 2
    }

    public Size Size
    {
      get { return _size; }
      set
      {
        _size = value;
        NotifyPropertyChanged("Size");
      }
    }
    /// <summary>
    /// Size starts at 100 by 100 and the axis maxima at 1, so Convert has a non-zero span before
    /// anything is set.
    /// </summary>
    private Size _size = new Size(100, 100);


    public List<DepthItem> Items
    {
      get { return _items; }
      set
      {
        _items = value;
        NotifyPropertyChanged("Items");
      }
    }

    public List<DepthItem> OrgItems
    {
      get { return _orgItems; }
    }
    private List<DepthItem> _orgItems = new List<DepthItem>();
    private List<DepthItem> _items = new List<DepthItem>();


    public bool PeakCycleEvaluation
    {
      get { return _peakCycleEvaluation; }
      set
      {
        if (_peakCycleEvaluation == value) return;
        _peakCycleEvaluation = value;
        NotifyPropertyChanged("PeakCycleEvaluation");
      }
    }
    private bool _peakCycleEvaluation;


    public double MinX
    {
      get { return _minX; }
      set
      {
        if (_minX == value) return;
        _minX = value;
        NotifyPropertyChanged("MinX");
      }
    }
    private double _minX;

    public double MaxX
    {
      get { return _maxX; }
      set
      {
        if (_maxX == value) return;
        _maxX = value;
        NotifyPropertyChanged("MaxX");
      }
    }
    private double _maxX = 1;

    public double MinY
    {
      get { return _minY; }
      set
      {
        if (_minY == value) return;
        _minY = value;
        NotifyPropertyChanged("MinY");
        NotifyPropertyChanged("IsInverted");
      }
    }
    private double _minY;

    public double MaxY
    {
      get { return _maxY; }
      set
      {
        if (_maxY == value) return;
        _maxY = value;
        NotifyPropertyChanged("MaxY");
        NotifyPropertyChanged("IsInverted");
      }
    }
    private double _maxY = 1;


    public double MinValidY
    {
      get { return _minValidY; }
      set
      {
        if (_minValidY == value) return;
        _minValidY = value;
        NotifyPropertyChanged("MinValidY");
      }
    }
    private double _minValidY;


    public double MaxValidY
    {
      get { return _maxValidY; }
      set
      {
        if (_maxValidY == value) return;
        _maxValidY = value;
        NotifyPropertyChanged("MaxValidY");
      }
    }
    private double _maxValidY = 1;


    public double IncompleteReleaseLimit
    {
      get { return _incompleteReleaseLimit; }
      set
      {
        if (_incompleteReleaseLimit == value) return;
        _incompleteReleaseLimit = value;
        NotifyPropertyChanged("IncompleteReleaseLimit");
      }
    }
    private double _incompleteReleaseLimit;


    public bool CorrectHandPos
    {
      get { return _correctHandPos; }
      set
      {
        if (_correctHandPos == value) return;
        _correctHandPos = value;
        NotifyPropertyChanged("CorrectHandPos");
      }
    }
    private bool _correctHandPos = true;



    public string Unit
    {
      get { return _unit; }
      set
      {
        if (_unit == value) return;
        _unit = value;
        NotifyPropertyChanged("Unit");
      }
    }
    private string _unit = "";



    public LabelLocationEnum LabelLocation
    {
      get { return _labelLocation; }
      set
      {
        _labelLocation = value;
        NotifyPropertyChanged("LabelLocation");
      }
    }
    private LabelLocationEnum _labelLocation;


    public double OffsetX
    {
      get { return _offsetX; }
      set
      {
        _offsetX = value;
        NotifyPropertyChanged("OffsetX");
      }
    }
    private double _offsetX;


    public void OnResize(Size newSize)
    {
      Size = new Size(newSize.Width, newSize.Height);

      // Clears the list and refills it in place rather than replacing it.
      _items.Clear();

      foreach (DepthItem p in _orgItems)
      {
        Point newP = Convert(p.X, p.Y);

        _items.Add(new DepthItem(newP.X, newP.Y,p.correctHandPos));
      }

      NotifyPropertyChanged("Items");
      NotifyPropertyChanged("Size.Width");
      NotifyPropertyChanged("Size.Height");
    }


    public void UpdateItems()
    {
      NotifyPropertyChanged("Items");
    }


    public void AddItem(double x, double y,bool handPos)
    {
      _orgItems.Add(new DepthItem(x, y,handPos));
      Point p = Convert(x, y);
      _items.Add(new DepthItem(p.X, p.Y,handPos));
    }


    /// <summary>
    /// Removes the same index from both lists, relying on them staying aligned.
    /// </summary>
    public void RemoveItem(int i)
    {
      _orgItems.RemoveAt(i);
      _items.RemoveAt(i);
    }


    /// <summary>
    /// Drops samples from the front until one has X at or above the limit, which assumes X rises
    /// along the list. The index is not advanced because each removal shifts the next sample into
    /// place. For example, X values 1, 2, 5, 3 with limit 3 lose 1 and 2 and keep 5 and 3.
    /// </summary>
    public void RemoveOldItems(double oldestTimeAllowed)
    {
      for (int i = 0; i < _orgItems.Count; )
      {
        if (_orgItems[i].X >= oldestTimeAllowed)
        {
          break;
        }
        else
        {
          RemoveItem(i);
        }
      }
    }


    public void ClearItems()
    {
      _orgItems.Clear();
      _items.Clear();
    }


    /// <summary>
    /// Maps linearly from the data range to pixels, with Y flipped so MinY sits at the bottom. For
    /// Size 200 by 100, X range 0 to 10 and Y range 0 to 50, the point (5, 20) maps to (100, 60).
    /// </summary>
    public Point Convert(double x, double y)
    {
      double xConvert = Size.Width * (x - MinX) / (MaxX - MinX);
      double yConvert = Size.Height - Size.Height * (y - MinY) / (MaxY - MinY);
      return new Point(xConvert, yConvert);
    }
  }
}
