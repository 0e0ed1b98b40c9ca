/*
 * Reports a success flag and the study parameters as KeyValue pairs; PayloadConverter's binder
 * accepts it when rebuilding payloads.
 */
using System;

namespace Quavinia.StudyServer.Transfer
{
  [Serializable]
  public class OpenResult
  {
    private bool _IsSuccessful;

    public bool IsSuccessful
    {
      get { return _IsSuccessful; }
      set { _IsSuccessful = value; }
    }

    /// <summary>
    /// Starts as an empty array rather than null, so an unset result enumerates as zero parameters.
    /// </summary>
    private KeyValue[] _studyParameters = new KeyValue[0];

    public KeyValue[] StudyParameters
    {
      get
      {
        return _studyParameters;
      }
      set
      {
        _studyParameters = value;
      }
    }
  }
}
