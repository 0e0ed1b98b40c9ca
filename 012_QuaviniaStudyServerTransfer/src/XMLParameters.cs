/*
 * Pairs a client id from ClientIdentity with a parameters string; the constructor sets both, and
 * the string stays settable afterwards.
 */
using System;

namespace Quavinia.StudyServer.Transfer
{
  [Serializable]
  public class XMLParameters : ClientIdentity
  {
    private string _ParametersXML;

    public XMLParameters()
    {
    }

    public XMLParameters(Guid clientId, string parametersXML)
      : base(clientId)
    {
      this.ParametersXML = parametersXML;
    }

    public string ParametersXML
    {
      get { return this._ParametersXML; }
      set { this._ParametersXML = value; }
    }
  }
}
