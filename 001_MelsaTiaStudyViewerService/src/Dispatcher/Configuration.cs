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
  public partial class Configuration {
    
    private StudyType[] uploadStudyTypesField;
    
    /// <remarks/>
    public StudyType[] UploadStudyTypes {
      get {
        return this.uploadStudyTypesField;
      }
      set {
        this.uploadStudyTypesField = value;
      }
    }
  }
}
