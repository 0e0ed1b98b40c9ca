namespace Quavinia.MelsaTia.StudyViewer.StudyService
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// The StudyService contract: the operations whose messages StudyService.cs wraps.
    /// </summary>
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "StudyService.StudyServiceSoap")]
    public interface StudyServiceSoap
    {
        [OperationContract(Action = "http://tempuri.org/Open", ReplyAction = "*")]
        OpenResponse Open(OpenRequest request);

        [OperationContract(Action = "http://tempuri.org/GetServerFrame", ReplyAction = "*")]
        GetServerFrameResponse GetServerFrame(GetServerFrameRequest request);

        [OperationContract(Action = "http://tempuri.org/GetServerPanoramicFrame", ReplyAction = "*")]
        GetServerPanoramicFrameResponse GetServerPanoramicFrame(GetServerPanoramicFrameRequest request);

        [OperationContract(Action = "http://tempuri.org/GetServerCrossSectionFrame", ReplyAction = "*")]
        GetServerCrossSectionFrameResponse GetServerCrossSectionFrame(GetServerCrossSectionFrameRequest request);

        [OperationContract(Action = "http://tempuri.org/GetParameter", ReplyAction = "*")]
        GetParameterResponse GetParameter(GetParameterRequest request);

        [OperationContract(Action = "http://tempuri.org/SetParameter", ReplyAction = "*")]
        SetParameterResponse SetParameter(SetParameterRequest request);

        [OperationContract(Action = "http://tempuri.org/Close", ReplyAction = "*")]
        CloseResponse Close(CloseRequest request);

        [OperationContract(Action = "http://tempuri.org/GetServerFrame2", ReplyAction = "*")]
        GetServerFrame2Response GetServerFrame2(GetServerFrame2Request request);
    }

    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public interface StudyServiceSoapChannel : StudyServiceSoap, IClientChannel
    {
    }

    /// <summary>
    /// Client of the StudyService. Every payload travels as bytes made by 012's PayloadConverter.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    public partial class StudyServiceSoapClient : ClientBase<StudyServiceSoap>, StudyServiceSoap
    {
        public StudyServiceSoapClient()
        {
        }

        public StudyServiceSoapClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        public StudyServiceSoapClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public StudyServiceSoapClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        OpenResponse StudyServiceSoap.Open(OpenRequest request)
        {
            return base.Channel.Open(request);
        }

        public byte[] Open(byte[] openParametersAsBytes)
        {
            OpenRequest inValue = new OpenRequest(new OpenRequestBody(openParametersAsBytes));
            OpenResponse retVal = ((StudyServiceSoap)(this)).Open(inValue);
            return retVal.Body.OpenResult;
        }

        GetServerFrameResponse StudyServiceSoap.GetServerFrame(GetServerFrameRequest request)
        {
            return base.Channel.GetServerFrame(request);
        }

        public byte[] GetServerFrame(byte[] serverFrameParametersAsBytes)
        {
            GetServerFrameRequest inValue = new GetServerFrameRequest(new GetServerFrameRequestBody(serverFrameParametersAsBytes));
            GetServerFrameResponse retVal = ((StudyServiceSoap)(this)).GetServerFrame(inValue);
            return retVal.Body.GetServerFrameResult;
        }

        GetServerPanoramicFrameResponse StudyServiceSoap.GetServerPanoramicFrame(GetServerPanoramicFrameRequest request)
        {
            return base.Channel.GetServerPanoramicFrame(request);
        }

        public byte[] GetServerPanoramicFrame(byte[] serverFrameParametersAsBytes)
        {
            GetServerPanoramicFrameRequest inValue = new GetServerPanoramicFrameRequest(new GetServerPanoramicFrameRequestBody(serverFrameParametersAsBytes));
            GetServerPanoramicFrameResponse retVal = ((StudyServiceSoap)(this)).GetServerPanoramicFrame(inValue);
            return retVal.Body.GetServerPanoramicFrameResult;
        }

        GetServerCrossSectionFrameResponse StudyServiceSoap.GetServerCrossSectionFrame(GetServerCrossSectionFrameRequest request)
        {
            return base.Channel.GetServerCrossSectionFrame(request);
        }

        public byte[] GetServerCrossSectionFrame(byte[] serverFrameParametersAsBytes)
        {
            GetServerCrossSectionFrameRequest inValue = new GetServerCrossSectionFrameRequest(new GetServerCrossSectionFrameRequestBody(serverFrameParametersAsBytes));
            GetServerCrossSectionFrameResponse retVal = ((StudyServiceSoap)(this)).GetServerCrossSectionFrame(inValue);
            return retVal.Body.GetServerCrossSectionFrameResult;
        }

        GetParameterResponse StudyServiceSoap.GetParameter(GetParameterRequest request)
        {
            return base.Channel.GetParameter(request);
        }

        public string GetParameter(string key)
        {
            GetParameterRequest inValue = new GetParameterRequest(new GetParameterRequestBody(key));
            GetParameterResponse retVal = ((StudyServiceSoap)(this)).GetParameter(inValue);
            return retVal.Body.GetParameterResult;
        }

        SetParameterResponse StudyServiceSoap.SetParameter(SetParameterRequest request)
        {
            return base.Channel.SetParameter(request);
        }

        public void SetParameter(string key, string value)
        {
            SetParameterRequest inValue = new SetParameterRequest(new SetParameterRequestBody(key, value));
            ((StudyServiceSoap)(this)).SetParameter(inValue);
        }

        CloseResponse StudyServiceSoap.Close(CloseRequest request)
        {
            return base.Channel.Close(request);
        }

        public void Close(byte[] clientIdentityAsBytes)
        {
            CloseRequest inValue = new CloseRequest(new CloseRequestBody(clientIdentityAsBytes));
            ((StudyServiceSoap)(this)).Close(inValue);
        }

        GetServerFrame2Response StudyServiceSoap.GetServerFrame2(GetServerFrame2Request request)
        {
            return base.Channel.GetServerFrame2(request);
        }

        public byte[] GetServerFrame2(byte[] serverFrameParameters2AsBytes)
        {
            GetServerFrame2Request inValue = new GetServerFrame2Request(new GetServerFrame2RequestBody(serverFrameParameters2AsBytes));
            GetServerFrame2Response retVal = ((StudyServiceSoap)(this)).GetServerFrame2(inValue);
            return retVal.Body.GetServerFrame2Result;
        }
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class OpenRequestBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] openParametersAsBytes;
        
        public OpenRequestBody()
        {
        }
        
        public OpenRequestBody(byte[] openParametersAsBytes)
        {
            this.openParametersAsBytes = openParametersAsBytes;
        }
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class OpenResponseBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] OpenResult;
        
        public OpenResponseBody()
        {
        }
        
        public OpenResponseBody(byte[] OpenResult)
        {
            this.OpenResult = OpenResult;
        }
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetServerFrameRequestBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] serverFrameParametersAsBytes;
        
        public GetServerFrameRequestBody()
        {
        }
        
        public GetServerFrameRequestBody(byte[] serverFrameParametersAsBytes)
        {
            this.serverFrameParametersAsBytes = serverFrameParametersAsBytes;
        }
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetServerFrameResponseBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] GetServerFrameResult;
        
        public GetServerFrameResponseBody()
        {
        }
        
        public GetServerFrameResponseBody(byte[] GetServerFrameResult)
        {
            this.GetServerFrameResult = GetServerFrameResult;
        }
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetServerPanoramicFrameRequestBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] serverFrameParametersAsBytes;
        
        public GetServerPanoramicFrameRequestBody()
        {
        }
        
        public GetServerPanoramicFrameRequestBody(byte[] serverFrameParametersAsBytes)
        {
            this.serverFrameParametersAsBytes = serverFrameParametersAsBytes;
        }
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetServerPanoramicFrameResponseBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] GetServerPanoramicFrameResult;
        
        public GetServerPanoramicFrameResponseBody()
        {
        }
        
        public GetServerPanoramicFrameResponseBody(byte[] GetServerPanoramicFrameResult)
        {
            this.GetServerPanoramicFrameResult = GetServerPanoramicFrameResult;
        }
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetServerCrossSectionFrameRequestBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] serverFrameParametersAsBytes;
        
        public GetServerCrossSectionFrameRequestBody()
        {
        }
        
        public GetServerCrossSectionFrameRequestBody(byte[] serverFrameParametersAsBytes)
        {
            this.serverFrameParametersAsBytes = serverFrameParametersAsBytes;
        }
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetParameterRequestBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string key;
        
        public GetParameterRequestBody()
        {
        }
        
        public GetParameterRequestBody(string key)
        {
            this.key = key;
        }
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetServerFrame2RequestBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] serverFrameParameters2AsBytes;
        
        public GetServerFrame2RequestBody()
        {
        }
        
        public GetServerFrame2RequestBody(byte[] serverFrameParameters2AsBytes)
        {
            this.serverFrameParameters2AsBytes = serverFrameParameters2AsBytes;
        }
    }
}
