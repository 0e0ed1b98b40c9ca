
/*
 * Holds the settings of a cross-section view as plain mutable fields and can take all of them from
 * another instance. Defaults are a 3 by 3 grid, slice thickness and pitch of 0.3 with steps of 1,
 * width 30 and height 50.
 */
namespace Quavinia.Common.Logic.Entity.Viewing
{
	public class CSViewState
	{
    private int _numCols = 3;
    private int _numRows = 3;
    private int _sliceThicknessStep = 1;
    private int _pitchStep = 1;
    private float _sliceThickness = 0.3f;
    private float _pitch = 0.3f;
    private float _width = 30;
    private float _height = 50;

    /// <summary>
    /// No setter checks its value, so zero or negative counts and sizes are stored as given.
    /// </summary>
    public int NumberOfColumns 
    {
      get
      {
        return _numCols;
      }
      set
      {
        _numCols = value;
      }

    }

    public int NumberOfRows 
    {
      get
      {
        return _numRows;
      }
      set
      {
        _numRows = value;
      }

    }

    public int SliceThicknessStep
    {
      get
      {
        return _sliceThicknessStep;
      }
      set
      {
        _sliceThicknessStep = value;
      }

    }

    public int PitchStep
    {
      get
      {
        return _pitchStep;
      }
      set
      {
        _pitchStep = value;
      }

    }

    public float SliceThickness
    {
      get
      {
        return _sliceThickness;
      }
      set
      {
        _sliceThickness = value;
      }

    }

    public float Pitch
    {
      get
      {
        return _pitch;
      }
      set
      {
        _pitch = value;
      }

    }

    public float Width
    {
      get
      {
        return _width;
      }
      set
      {
        _width = value;
      }
    }

    public float Height
    {
      get
      {
        return _height;
      }
      set
      {
        _height = value;
      }
    }

    /// <summary>
    /// A null source leaves this instance unchanged; otherwise all eight fields are read through
    /// the source's public properties.
    /// </summary>
    public void Copy(CSViewState src)
    {
      if (src == null)
        return;

      _width = src.Width;
      _height = src.Height;
      _pitchStep = src.PitchStep;
      _sliceThicknessStep = src.SliceThicknessStep;
      _pitch = src.Pitch;
      _sliceThickness = src.SliceThickness;
      _numRows = src.NumberOfRows;
      _numCols = src.NumberOfColumns;
    }
	}
}
