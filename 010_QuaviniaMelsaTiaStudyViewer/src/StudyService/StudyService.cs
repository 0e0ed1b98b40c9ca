namespace Quavinia.MelsaTia.StudyViewer.StudyService
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    /// <summary>
    /// Wrapper for the Open operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class OpenRequest
    {
        
        [MessageBodyMember(Name="Open", Namespace="http://tempuri.org/", Order=0)]
        public OpenRequestBody Body;
        
        public OpenRequest()
        {
        }
        
        public OpenRequest(OpenRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    /// <summary>
    /// Wrapper for the OpenResponse operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class OpenResponse
    {
        
        [MessageBodyMember(Name="OpenResponse", Namespace="http://tempuri.org/", Order=0)]
        public OpenResponseBody Body;
        
        public OpenResponse()
        {
        }
        
        public OpenResponse(OpenResponseBody Body)
        {
            this.Body = Body;
        }
    }

    /// <summary>
    /// Wrapper for the GetServerFrame operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class GetServerFrameRequest
    {
        
        [MessageBodyMember(Name="GetServerFrame", Namespace="http://tempuri.org/", Order=0)]
        public GetServerFrameRequestBody Body;
        
        public GetServerFrameRequest()
        {
        }
        
        public GetServerFrameRequest(GetServerFrameRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    /// <summary>
    /// Wrapper for the GetServerFrameResponse operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class GetServerFrameResponse
    {
        
        [MessageBodyMember(Name="GetServerFrameResponse", Namespace="http://tempuri.org/", Order=0)]
        public GetServerFrameResponseBody Body;
        
        public GetServerFrameResponse()
        {
        }
        
        public GetServerFrameResponse(GetServerFrameResponseBody Body)
        {
            this.Body = Body;
        }
    }

    /// <summary>
    /// Wrapper for the GetServerPanoramicFrame operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class GetServerPanoramicFrameRequest
    {
        
        [MessageBodyMember(Name="GetServerPanoramicFrame", Namespace="http://tempuri.org/", Order=0)]
        public GetServerPanoramicFrameRequestBody Body;
        
        public GetServerPanoramicFrameRequest()
        {
        }
        
        public GetServerPanoramicFrameRequest(GetServerPanoramicFrameRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    /// <summary>
    /// Wrapper for the GetServerPanoramicFrameResponse operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class GetServerPanoramicFrameResponse
    {
        
        [MessageBodyMember(Name="GetServerPanoramicFrameResponse", Namespace="http://tempuri.org/", Order=0)]
        public GetServerPanoramicFrameResponseBody Body;
        
        public GetServerPanoramicFrameResponse()
        {
        }
        
        public GetServerPanoramicFrameResponse(GetServerPanoramicFrameResponseBody Body)
        {
            this.Body = Body;
        }
    }

    /// <summary>
    /// Wrapper for the GetServerCrossSectionFrame operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class GetServerCrossSectionFrameRequest
    {
        
        [MessageBodyMember(Name="GetServerCrossSectionFrame", Namespace="http://tempuri.org/", Order=0)]
        public GetServerCrossSectionFrameRequestBody Body;
        
        public GetServerCrossSectionFrameRequest()
        {
        }
        
        public GetServerCrossSectionFrameRequest(GetServerCrossSectionFrameRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    /// <summary>
    /// Wrapper for the GetServerCrossSectionFrameResponse operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class GetServerCrossSectionFrameResponse
    {
        
        [MessageBodyMember(Name="GetServerCrossSectionFrameResponse", Namespace="http://tempuri.org/", Order=0)]
        public GetServerCrossSectionFrameResponseBody Body;
        
        public GetServerCrossSectionFrameResponse()
        {
        }
        
        public GetServerCrossSectionFrameResponse(GetServerCrossSectionFrameResponseBody Body)
        {
            this.Body = Body;
        }
    }

    /// <summary>
    /// Wrapper for the GetParameter operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class GetParameterRequest
    {
        
        [MessageBodyMember(Name="GetParameter", Namespace="http://tempuri.org/", Order=0)]
        public GetParameterRequestBody Body;
        
        public GetParameterRequest()
        {
        }
        
        public GetParameterRequest(GetParameterRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    /// <summary>
    /// Wrapper for the GetParameterResponse operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class GetParameterResponse
    {
        
        [MessageBodyMember(Name="GetParameterResponse", Namespace="http://tempuri.org/", Order=0)]
        public GetParameterResponseBody Body;
        
        public GetParameterResponse()
        {
        }
        
        public GetParameterResponse(GetParameterResponseBody Body)
        {
            this.Body = Body;
        }
    }

    /// <summary>
    /// Wrapper for the SetParameter operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class SetParameterRequest
    {
        
        [MessageBodyMember(Name="SetParameter", Namespace="http://tempuri.org/", Order=0)]
        public SetParameterRequestBody Body;
        
        public SetParameterRequest()
        {
        }
        
        public SetParameterRequest(SetParameterRequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    /// <summary>
    /// Wrapper for the SetParameterResponse operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class SetParameterResponse
    {
        
        [MessageBodyMember(Name="SetParameterResponse", Namespace="http://tempuri.org/", Order=0)]
        public SetParameterResponseBody Body;
        
        public SetParameterResponse()
        {
        }
        
        public SetParameterResponse(SetParameterResponseBody Body)
        {
            this.Body = Body;
        }
    }
    
    /// <summary>
    /// Wrapper for the Close operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class CloseRequest
    {
        
        [MessageBodyMember(Name="Close", Namespace="http://tempuri.org/", Order=0)]
        public CloseRequestBody Body;
        
        public CloseRequest()
        {
        }
        
        public CloseRequest(CloseRequestBody Body)
        {
            this.Body = Body;
        }
    }

    /// <summary>
    /// Wrapper for the CloseResponse operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class CloseResponse
    {
        
        [MessageBodyMember(Name="CloseResponse", Namespace="http://tempuri.org/", Order=0)]
        public CloseResponseBody Body;
        
        public CloseResponse()
        {
        }
        
        public CloseResponse(CloseResponseBody Body)
        {
            this.Body = Body;
        }
    }

    /// <summary>
    /// Wrapper for the GetServerFrame2 operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class GetServerFrame2Request
    {
        
        [MessageBodyMember(Name="GetServerFrame2", Namespace="http://tempuri.org/", Order=0)]
        public GetServerFrame2RequestBody Body;
        
        public GetServerFrame2Request()
        {
        }
        
        public GetServerFrame2Request(GetServerFrame2RequestBody Body)
        {
            this.Body = Body;
        }
    }
    
    /// <summary>
    /// Wrapper for the GetServerFrame2Response operation.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [MessageContract(IsWrapped = false)]
    public class GetServerFrame2Response
    {
        
        [MessageBodyMember(Name="GetServerFrame2Response", Namespace="http://tempuri.org/", Order=0)]
        public GetServerFrame2ResponseBody Body;
        
        public GetServerFrame2Response()
        {
        }
        
        public GetServerFrame2Response(GetServerFrame2ResponseBody Body)
        {
            this.Body = Body;
        }
    }
    
    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetServerCrossSectionFrameResponseBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] GetServerCrossSectionFrameResult;
        
        public GetServerCrossSectionFrameResponseBody()
        {
        }
        
        public GetServerCrossSectionFrameResponseBody(byte[] GetServerCrossSectionFrameResult)
        {
            this.GetServerCrossSectionFrameResult = GetServerCrossSectionFrameResult;
        }
    }
    
    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetParameterResponseBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetParameterResult;
        
        public GetParameterResponseBody()
        {
        }
        
        public GetParameterResponseBody(string GetParameterResult)
        {
            this.GetParameterResult = GetParameterResult;
        }
    }
    
    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SetParameterRequestBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string key;
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string value;
        
        public SetParameterRequestBody()
        {
        }
        
        public SetParameterRequestBody(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute()]
    public class SetParameterResponseBody
    {
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class CloseRequestBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] clientIdentityAsBytes;
        
        public CloseRequestBody()
        {
        }
        
        public CloseRequestBody(byte[] clientIdentityAsBytes)
        {
            this.clientIdentityAsBytes = clientIdentityAsBytes;
        }
    }
    
    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute()]
    public class CloseResponseBody
    {
    }

    /// <summary>
    /// The body of the message.
    /// </summary>
    [DebuggerStepThrough()]
    [GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetServerFrame2ResponseBody
    {
        
        [DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] GetServerFrame2Result;
        
        public GetServerFrame2ResponseBody()
        {
        }
        
        public GetServerFrame2ResponseBody(byte[] GetServerFrame2Result)
        {
            this.GetServerFrame2Result = GetServerFrame2Result;
        }
    }
}
