// Stand-in for the study server (not in the repository): serves the studies of one folder through
// 010's StudyService contract. Open reads a study with 007's StudyManager and answers its parameters;
// the frame operations cut the frames out of the opened study with 007 and send them through 012's
// PayloadConverter.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.ServiceModel;
using DICOMLib;
using Quavinia.MelsaTia.StudyViewer.StudyService;
using Quavinia.StudyServer.Transfer;

namespace Quavinia.StudyServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class StudyService : StudyServiceSoap
    {
        private readonly string _folder;
        private readonly Dictionary<Guid, StudyManager> _studies = new Dictionary<Guid, StudyManager>();
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        public StudyService(string folder)
        {
            _folder = folder;
        }

        public OpenResponse Open(OpenRequest request)
        {
            OpenParameters p = (OpenParameters)PayloadConverter.Deserialize(request.Body.openParametersAsBytes);
            OpenResult result = new OpenResult();
            string file = Path.Combine(_folder, Path.GetFileName(p.FileName ?? ""));
            StudyManager manager = File.Exists(file) ? StudyManager.GetStudyManager(file) : null;
            if (manager != null && manager.OpenStudy() == OpenStudyResult.Success)
            {
                Close(p.ClientId);
                _studies[p.ClientId] = manager;
                result.IsSuccessful = true;
                result.StudyParameters = Parameters(manager);
            }
            return new OpenResponse(new OpenResponseBody(PayloadConverter.Serialize(result)));
        }

        public GetServerFrameResponse GetServerFrame(GetServerFrameRequest request)
        {
            ServerFrameParameters p = (ServerFrameParameters)PayloadConverter.Deserialize(request.Body.serverFrameParametersAsBytes);
            ushort[,] frame = Study(p.ClientId).Frame(p.FrameNumber, (SliceType)p.SliceType, p.SliceThickness, p.RotationMatrix, p.Mip);
            return new GetServerFrameResponse(new GetServerFrameResponseBody(Send(frame)));
        }

        public GetServerPanoramicFrameResponse GetServerPanoramicFrame(GetServerPanoramicFrameRequest request)
        {
            ServerFrameParameters p = (ServerFrameParameters)PayloadConverter.Deserialize(request.Body.serverFrameParametersAsBytes);
            LoadFrameStatus status;
            ushort[,] frame = Study(p.ClientId).PanoramicFrame(p.PanoramicPoints, p.OffsetCurvePoints1, p.OffsetCurvePoints2,
                p.SliceThickness, p.RotationMatrix, p.IsOriginalRotMatrix, p.Mip, out status);
            return new GetServerPanoramicFrameResponse(new GetServerPanoramicFrameResponseBody(Send(frame)));
        }

        /// <summary>
        /// A cross-section is a panoramic cut of CrossSectionHeight (in cm) centred on the current axial
        /// frame, kept inside the volume, as the viewer cuts it from a local study.
        /// </summary>
        public GetServerCrossSectionFrameResponse GetServerCrossSectionFrame(GetServerCrossSectionFrameRequest request)
        {
            ServerFrameParameters p = (ServerFrameParameters)PayloadConverter.Deserialize(request.Body.serverFrameParametersAsBytes);
            StudyManager manager = Study(p.ClientId);
            int sizeZ = Convert.ToInt32(manager.GetParameter(StudyParameter.CubeSizeZ));
            int height = Math.Min((int)(p.CrossSectionHeight / Convert.ToSingle(manager.GetParameter(StudyParameter.VoxelSizeX)) + 0.5f), sizeZ);
            int bottom = Math.Max(0, Math.Min(p.CurrentAxialFrameNumber - height / 2, sizeZ - height));
            LoadFrameStatus status;
            ushort[,] frame = manager.PanoramicFrame(p.PanoramicPoints, p.OffsetCurvePoints1, p.OffsetCurvePoints2,
                p.SliceThickness, bottom, height, p.RotationMatrix, p.IsOriginalRotMatrix, p.Mip, out status);
            return new GetServerCrossSectionFrameResponse(new GetServerCrossSectionFrameResponseBody(Send(frame)));
        }

        /// <summary>The axial, coronal or sagittal frame as a grey picture under the asked window and level.</summary>
        public GetServerFrame2Response GetServerFrame2(GetServerFrame2Request request)
        {
            ServerFrameParameters2 p = (ServerFrameParameters2)PayloadConverter.Deserialize(request.Body.serverFrameParameters2AsBytes);
            SliceType view = (SliceType)p.SliceType;
            int number = view == SliceType.Coronal ? p.FrameNumberCoronal : view == SliceType.Sagittal ? p.FrameNumberSagittal : p.FrameNumberAxial;
            ushort[,] frame = Study(p.ClientId).Frame(number, view, p.SliceThickness, null, p.Mip);
            ServerFrame2 result = new ServerFrame2();
            if (frame != null)
            {
                result.FrameWidth = frame.GetLength(0);
                result.FrameHeight = frame.GetLength(1);
                result.ServerBitmap = Picture(frame, p.Window, p.Level);
            }
            return new GetServerFrame2Response(new GetServerFrame2ResponseBody(PayloadConverter.CompressAndSerialize(result)));
        }

        public GetParameterResponse GetParameter(GetParameterRequest request)
        {
            string value;
            _parameters.TryGetValue(request.Body.key ?? "", out value);
            return new GetParameterResponse(new GetParameterResponseBody(value));
        }

        public SetParameterResponse SetParameter(SetParameterRequest request)
        {
            _parameters[request.Body.key ?? ""] = request.Body.value;
            return new SetParameterResponse(new SetParameterResponseBody());
        }

        public CloseResponse Close(CloseRequest request)
        {
            Close(((ClientIdentity)PayloadConverter.Deserialize(request.Body.clientIdentityAsBytes)).ClientId);
            return new CloseResponse(new CloseResponseBody());
        }

        private void Close(Guid clientId)
        {
            StudyManager manager;
            if (_studies.TryGetValue(clientId, out manager))
            {
                _studies.Remove(clientId);
                manager.CloseStudy();
            }
        }

        private StudyManager Study(Guid clientId)
        {
            StudyManager manager;
            if (!_studies.TryGetValue(clientId, out manager))
                throw new FaultException("No study is open for client " + clientId);
            return manager;
        }

        /// <summary>Every parameter the study holds, named as StudyManager.StudyParameterFromString reads it.</summary>
        private static KeyValue[] Parameters(StudyManager manager)
        {
            List<KeyValue> list = new List<KeyValue>();
            foreach (StudyParameter param in Enum.GetValues(typeof(StudyParameter)))
            {
                object value = null;
                try { value = manager.GetParameter(param); }
                catch (Exception) { }
                if (value != null && value.GetType().IsSerializable)
                {
                    KeyValue kv = new KeyValue();
                    kv.Key = param.ToString();
                    kv.Value = value;
                    list.Add(kv);
                }
            }
            return list.ToArray();
        }

        /// <summary>The frame losslessly compressed, so the viewer sees the study's own pixels.</summary>
        private static byte[] Send(ushort[,] frame)
        {
            if (frame == null)
                throw new FaultException("The frame could not be made");
            ServerFrame serverFrame = new ServerFrame();
            serverFrame.FrameResult = frame;
            serverFrame.CompMethod = CompressionMethod.ZLib;
            return PayloadConverter.CompressAndSerialize(serverFrame);
        }

        private static Bitmap Picture(ushort[,] frame, int window, int level)
        {
            int width = frame.GetLength(0), height = frame.GetLength(1);
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            double low = level - window / 2.0, scale = 255.0 / Math.Max(1, window);
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                {
                    int grey = (int)Math.Max(0, Math.Min(255, (frame[x, y] - low) * scale));
                    bitmap.SetPixel(x, y, Color.FromArgb(grey, grey, grey));
                }
            return bitmap;
        }
    }
}
