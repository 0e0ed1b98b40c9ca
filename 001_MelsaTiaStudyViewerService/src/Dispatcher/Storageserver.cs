using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
namespace MelsaTia.StudyViewerService.Dispatcher
{
  /// <remarks/>
  [GeneratedCodeAttribute("System.Xml", "4.0.30319.233")]
  [SerializableAttribute()]
  [DebuggerStepThroughAttribute()]
  [DesignerCategoryAttribute("code")]
  [XmlTypeAttribute(Namespace="http://tempuri.org/")]
  public partial class StorageServer {
    
    private System.Guid storageServerIdField;
    
    private string nameField;
    
    private string descriptionField;
    
    private string hostnameField;
    
    private string pathField;
    
    private string usernameField;
    
    private string passwordField;
    
    private string studyServerUrlField;
    
    /// <remarks/>
    public System.Guid StorageServerId {
      get {
        return this.storageServerIdField;
      }
      set {
        this.storageServerIdField = value;
      }
    }
    
    /// <remarks/>
    public string Name {
      get {
        return this.nameField;
      }
      set {
        this.nameField = value;
      }
    }
    
    /// <remarks/>
    public string Description {
      get {
        return this.descriptionField;
      }
      set {
        this.descriptionField = value;
      }
    }
    
    /// <remarks/>
    public string Hostname {
      get {
        return this.hostnameField;
      }
      set {
        this.hostnameField = value;
      }
    }
    
    /// <remarks/>
    public string Path {
      get {
        return this.pathField;
      }
      set {
        this.pathField = value;
      }
    }
    
    /// <remarks/>
    public string Username {
      get {
        return this.usernameField;
      }
      set {
        this.usernameField = value;
      }
    }
    
    /// <remarks/>
    public string Password {
      get {
        return this.passwordField;
      }
      set {
        this.passwordField = value;
      }
    }
    
    /// <remarks/>
    public string StudyServerUrl {
      get {
        return this.studyServerUrlField;
      }
      set {
        this.studyServerUrlField = value;
      }
    }
  }
}
