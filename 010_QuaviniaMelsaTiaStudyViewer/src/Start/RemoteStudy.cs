/*
 * The viewer's remote mode: a study that a study server holds, shown in a StudyView. Open asks the
 * server (through the StudyService client) to open the study and hands the parameters it answers to
 * StudyView.OpenRemoteStudy; the view's three remote events are answered with the server's frames,
 * decompressed by PayloadConverter. SwitchToLocalMode moves the study onto its local file; Close
 * closes the study on the server.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using DICOMLib;
using Quavinia._3DCT.Viewing.UI.Views;
using Quavinia.Common.CustomData;
using Quavinia.Common.Logic.Entity.Drawing;
using Quavinia.Common.Logic.Entity.Viewing;
using Quavinia.MelsaTia.StudyViewer.StudyService;
using Quavinia.StudyServer.Transfer;

namespace Quavinia.MelsaTia.StudyViewer.Start
{
    public class RemoteStudy
    {
        private readonly StudyView _view;
        private readonly StudyServiceSoapClient _client;
        private readonly Guid _clientId = Guid.NewGuid();
        private bool _open;

        public RemoteStudy(StudyView view, string address)
        {
            _view = view;
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            _client = new StudyServiceSoapClient(binding, new EndpointAddress(address));
        }

        /// <summary>Opens the study on the server and in the view; Failed when the server doesn't hold it.</summary>
        public OpenStudyResult Open(string studyName)
        {
            byte[] request = PayloadConverter.Serialize(new OpenParameters(_clientId, studyName, null));
            OpenResult result = (OpenResult)PayloadConverter.Deserialize(Call(() => _client.Open(request)));
            if (!result.IsSuccessful)
                return OpenStudyResult.Failed;
            _open = true;
            List<NameValue> parameters = new List<NameValue>();
            foreach (KeyValue kv in result.StudyParameters)
                parameters.Add(new NameValue(kv.Key, kv.Value));
            _view.IsRemoteStudy = true;
            _view.RemoteFrameNeeded += view_RemoteFrameNeeded;
            _view.RemotePanoramicFrameNeeded += view_RemotePanoramicFrameNeeded;
            _view.RemoteCrossSectionFrameNeeded += view_RemoteCrossSectionFrameNeeded;
            _view.OpenRemoteStudy(parameters);
            return OpenStudyResult.Success;
        }

        /// <summary>
        /// Moves the study onto its local file. The file loads in the background; once it is open the
        /// view leaves remote mode and the study is closed on the server.
        /// </summary>
        public OpenStudyResult SwitchToLocalMode(string fileName)
        {
            _view.StudyOpened += view_StudyOpened;
            return _view.SwitchToLocalMode(fileName);
        }

        private void view_StudyOpened()
        {
            _view.StudyOpened -= view_StudyOpened;
            _view.IsRemoteStudy = false;
            Close();
        }

        /// <summary>Closes the study on the server, then the client.</summary>
        public void Close()
        {
            if (_open)
            {
                _open = false;
                _view.RemoteFrameNeeded -= view_RemoteFrameNeeded;
                _view.RemotePanoramicFrameNeeded -= view_RemotePanoramicFrameNeeded;
                _view.RemoteCrossSectionFrameNeeded -= view_RemoteCrossSectionFrameNeeded;
                byte[] identity = PayloadConverter.Serialize(new ClientIdentity(_clientId));
                Call(() => { _client.Close(identity); return true; });
            }
            Call(() => { _client.Close(); return true; });
        }

        /// <summary>The frame as the view cuts it from a local study: the slab is the view's thickness step in voxels.</summary>
        private void view_RemoteFrameNeeded(FrameDescriptor desc, ViewState vs, double[] rotationMatrix, out ushort[,] frameData)
        {
            ServerFrameParameters p = new ServerFrameParameters(_clientId);
            p.FrameNumber = desc.FrameNumber;
            p.SliceType = (int)desc.View;
            p.Mip = vs.Mip;
            if (desc.View == SliceType.Frame)
                p.SliceThickness = _view.Study.PixelSize.Width;
            else
            {
                p.SliceThickness = Convert.ToSingle(_view.Study.GetParameter(StudyParameter.VoxelSizeZ)) * vs.SliceThicknessStep;
                p.RotationMatrix = rotationMatrix;
            }
            byte[] request = PayloadConverter.Serialize(p);
            frameData = Frame(Call(() => _client.GetServerFrame(request)));
        }

        private void view_RemotePanoramicFrameNeeded(float[,] panoramicPoints, float[,] offsetCurvePoints1, float[,] offsetCurvePoints2,
            float thickness, double[] rotationMatrix, bool isOriginalRotMatrix, bool mip, out ushort[,] frameData)
        {
            ServerFrameParameters p = Curve(panoramicPoints, offsetCurvePoints1, offsetCurvePoints2, thickness, rotationMatrix, isOriginalRotMatrix, mip);
            byte[] request = PayloadConverter.Serialize(p);
            frameData = Frame(Call(() => _client.GetServerPanoramicFrame(request)));
        }

        private void view_RemoteCrossSectionFrameNeeded(float[,] panoramicPoints, float[,] offsetCurvePoints1, float[,] offsetCurvePoints2,
            float thickness, int axFrameNumber, int height, double[] rotationMatrix, bool isOriginalRotMatrix, bool mip, out ushort[,] frameData)
        {
            ServerFrameParameters p = Curve(panoramicPoints, offsetCurvePoints1, offsetCurvePoints2, thickness, rotationMatrix, isOriginalRotMatrix, mip);
            p.CurrentAxialFrameNumber = axFrameNumber;
            p.CrossSectionHeight = height;
            byte[] request = PayloadConverter.Serialize(p);
            frameData = Frame(Call(() => _client.GetServerCrossSectionFrame(request)));
        }

        private ServerFrameParameters Curve(float[,] panoramicPoints, float[,] offsetCurvePoints1, float[,] offsetCurvePoints2,
            float thickness, double[] rotationMatrix, bool isOriginalRotMatrix, bool mip)
        {
            ServerFrameParameters p = new ServerFrameParameters(_clientId);
            p.PanoramicPoints = panoramicPoints;
            p.OffsetCurvePoints1 = offsetCurvePoints1;
            p.OffsetCurvePoints2 = offsetCurvePoints2;
            p.SliceThickness = thickness;
            p.RotationMatrix = rotationMatrix;
            p.IsOriginalRotMatrix = isOriginalRotMatrix;
            p.Mip = mip;
            return p;
        }

        /// <summary>
        /// Calls the server outside the UI thread's synchronization context: under Mono a reply posted
        /// to the context of the waiting (blocked) UI thread is never taken and the call times out.
        /// </summary>
        private static T Call<T>(Func<T> call)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return call();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        private static ushort[,] Frame(byte[] reply)
        {
            return ((ServerFrame)PayloadConverter.DeserializeAndDecompress(reply)).FrameResult;
        }
    }
}
