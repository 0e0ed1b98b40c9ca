/*
 * Tracks what is selected in a patient grid: a patient, a visit, one study or a list of studies.
 * It reports which patient and which non-fake studies that selection covers. Assigning
 * SelectedObject clears all four typed fields, sets the one matching the object's type, records
 * the matching SelectionMode and raises SelectionChanged. Fake studies count for
 * IsPatientOrFakeStudySelected but are filtered out of GetSelectedStudies and everything built on
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavinia.Data;

namespace Quavinia.Common.Logic.Model.Grid
{
  public class PatientSelection
  {
    #region Private members
    private object _selectedObject;
    private Entity.Patient _selectedPatient;
    private Entity.Study _selectedStudy;
    private Entity.Visit _selectedVisit;
    private List<Entity.Study> _selectedStudies;
    #endregion

    #region Public members
    /// <summary>
    /// Every assignment raises SelectionChanged, even when the same object is set again. An object
    /// of any other type is kept here but leaves the mode at None.
    /// </summary>
    public object SelectedObject
    {
      get
      {
        return _selectedObject;
      }
      set
      {
        _selectedObject = value;
        SetSelection();
      }
    }

    public bool IsAnythingSelected
    {
      get
      {
        return !(SelectionMode == PatientSelectionMode.None);
      }
    }

    /// <summary>
    /// Patient and visit selections contain no studies, so export is off for them; a list holding
    /// only fake studies also gives false.
    /// </summary>
    public bool IsExportEnabled
    {
      get
      {
        return GetSelectedStudies().Count > 0;
      }
    }

    public bool IsPatientSelected
    {
      get
      {
        return !(SelectedPatient == null);
      }
    }

    /// <summary>
    /// Example: a study list [fake, real] gives true here because its first entry is fake, while
    /// GetSelectedStudy still returns the real one.
    /// </summary>
    public bool IsPatientOrFakeStudySelected
    {
      get
      {
        return (IsPatientSelected || IsLastSelectedStudyFake);
      }
    }

    public bool IsStudySelected
    {
      get
      {
        return SelectedStudy != null && !SelectedStudy.IsFake;
      }
    }

    public bool IsDeleteEnabled
    {
      get
      {
        return IsExportEnabled;
      }
    }
    #endregion

    #region Private properties

    /// <summary>
    /// Each typed setter also sets SelectionMode, even when assigned null, which is why ResetState
    /// sets None last.
    /// </summary>
    private Entity.Patient SelectedPatient
    {
      get
      {
        return _selectedPatient;
      }
      set
      {
        _selectedPatient = value;
        SelectionMode = PatientSelectionMode.Patient;
      }
    }

    private Entity.Study SelectedStudy
    {
      get
      {
        return _selectedStudy;
      }
      set
      {
        _selectedStudy = value;
        SelectionMode = PatientSelectionMode.Study;
      }
    }

    private Entity.Visit SelectedVisit
    {
      get
      {
        return _selectedVisit;
      }
      set
      {
        _selectedVisit = value;
        SelectionMode = PatientSelectionMode.Visit;
      }
    }

    private List<Entity.Study> SelectedStudies
    {
      get
      {
        return _selectedStudies;
      }
      set
      {
        _selectedStudies = value;
        SelectionMode = PatientSelectionMode.Studies;
      }
    }

    private PatientSelectionMode SelectionMode { get; set; }

    /// <summary>
    /// Takes index 0 of the current list, or null when the list is empty.
    /// </summary>
    private Entity.Study GetLastSelectedStudy(bool includeFake)
    {
      var studies = includeFake ? GetCurrentStudiesIncludingFake() : GetSelectedStudies();
      return studies.Count > 0 ? studies[0] : null;
    }

    private bool IsLastSelectedStudyFake
    {
      get
      {
        var study = GetLastSelectedStudy(true);
        return study != null && study.IsFake;
      }
    }
    #endregion

    #region Public Methods

    #region Events

    public event EventHandler SelectionChanged;
    #endregion

    #region Methods

    /// <summary>
    /// Study and Visit modes are entered only through SetSelection with a non-null object, so those
    /// dereferences always have a target. An empty study list gives null.
    /// </summary>
    public Entity.Patient GetCurrentPatient()
    {
      Entity.Patient patient = null;

      switch (SelectionMode)
      {
        case PatientSelectionMode.Patient:
          patient = SelectedPatient;
          break;
        case PatientSelectionMode.Studies:
          {
            if (SelectedStudies.Count > 0)
              patient = SelectedStudies[0].Patient;
          }
          break;
        case PatientSelectionMode.Study:
          patient = SelectedStudy.Patient;
          break;
        case PatientSelectionMode.Visit:
          patient = SelectedVisit.Patient;
          break;
        default:
          patient = null;
          break;
      }

      return patient;
    }

    public List<Entity.Study> GetSelectedStudies()
    {
      return GetCurrentStudiesIncludingFake()
        .Where(s => !s.IsFake)
        .ToList();
    }

    public Entity.Study GetSelectedStudy()
    {
      return GetLastSelectedStudy(false);
    }

    #endregion
    #endregion

    #region Private Methods

    /// <summary>
    /// ResetState clears both fields before any new selection, so at most one of the single study
    /// and the list is set; the single study is checked first.
    /// </summary>
    private List<Entity.Study> GetCurrentStudiesIncludingFake()
    {
      var list = new List<Entity.Study>();

      if (SelectedStudy != null)
        list.Add(SelectedStudy);
      else if (SelectedStudies != null)
        list.AddRange(SelectedStudies);

      return list;
    }

    private void RaiseSelectionChanged()
    {
      if (SelectionChanged != null)
        SelectionChanged(this, new EventArgs());
    }

    /// <summary>
    /// A null object and an unrecognized type both end with mode None, which ResetState leaves in
    /// place.
    /// </summary>
    private void SetSelection()
    {
      ResetState();

      if (_selectedObject is Entity.Patient)
        SelectedPatient = _selectedObject as Entity.Patient;
      else if (_selectedObject is Entity.Visit)
        SelectedVisit = _selectedObject as Entity.Visit;
      else if (_selectedObject is Entity.Study)
        SelectedStudy = _selectedObject as Entity.Study;
      else if (_selectedObject is List<Entity.Study>)
        SelectedStudies = _selectedObject as List<Entity.Study>;
      else if (_selectedObject == null)
        SelectionMode = PatientSelectionMode.None;

      RaiseSelectionChanged();
    }

    /// <summary>
    /// Clearing through the setters would leave SelectionMode at Visit, so it must be reset to None
    /// afterwards; otherwise a cleared selection would report a visit.
    /// </summary>
    private void ResetState()
    {
      SelectedPatient = null;
      SelectedStudy = null;
      SelectedStudies = null;
      SelectedVisit = null;
      SelectionMode = PatientSelectionMode.None;
    }
    #endregion
  }
}
