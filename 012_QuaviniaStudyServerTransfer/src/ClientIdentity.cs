/*
 * Carries a client's Guid inside serializable payloads; the setter is private, so the id is fixed
 * by the constructor or by deserialization.
 */
using System;

namespace Quavinia.StudyServer.Transfer
{
  [Serializable]
  public class ClientIdentity
  {
    private Guid _ClientId;

    public ClientIdentity()
    {
    }

    public ClientIdentity(Guid clientId)
    {
      this.ClientId = clientId;
    }

    public Guid ClientId
    {
      get { return _ClientId; }
      private set { _ClientId = value; }
    }

    public string ClientIdString
    {
      get { return this.ClientId.ToString(); }
    }

  }
}
