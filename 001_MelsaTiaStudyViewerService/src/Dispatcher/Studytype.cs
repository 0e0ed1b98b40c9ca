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
  public partial class StudyType {
    
    private int idField;
    
    private string nameField;
    
    /// <remarks/>
    public int Id {
      get {
        return this.idField;
      }
      set {
        this.idField = value;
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
  }
}
