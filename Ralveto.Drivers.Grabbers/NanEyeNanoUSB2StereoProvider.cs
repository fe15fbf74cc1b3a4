using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Ralveto.Drivers.Grabbers
{
    /// <summary>
    /// Stereo wrapper around a single BravaTix: board setup, capture, register and exposure
    /// calls are forwarded, and images are split into left and right events by sensor ID.
    /// </summary>
    public class NanEyeNanoUSB2StereoProvider : IDataProcessed, ICameraDataProvider, IDisposable
    {
        BravaTix provider;
        public NanEyeNanoUSB2StereoProvider()
        {
                        
            provider = new BravaTix();

            // The default FPGA file is only assigned when no shared bin file has been configured
            // in Location.Paths; otherwise Initialize takes the configured file.
            if (Location.Paths.BinFile == "")
            {
                provider.BinFile = "nanousb2_fpga_v07.bin";
            }
           
            // Board geometry and sensor settings are set before Initialize, which receives 2 for
            // the two image sensors.
            provider.Height = 250;
            provider.Width = 250;
            provider.SenId = 3;
            provider.NumBits = 10;

            provider.Initialize(2);
        }

        public void SetDebug(bool debug)
        {
            provider.SetDebug(debug);
        }

        /// <summary>
        /// Both provider streams feed one handler, which routes by SensorID, so calling this twice
        /// subscribes twice and each image is raised twice.
        /// </summary>
        public void SetImageProcessedEventPerCamera()
        {
            //Set Events to get events per camera in the interface
            //This is implemented because the viewer doesn't allow to use a paramenter in the event, 
            //so there is the need to swap the camera index to left and right
            provider.ImageProcessed1 += new EventHandler<OnImageReceivedBitmapEventArgs>(provider_ImageProcessed);
            provider.ImageProcessed2 += new EventHandler<OnImageReceivedBitmapEventArgs>(provider_ImageProcessed);
            
        }

        void provider_ImageProcessed(object sender, OnImageReceivedBitmapEventArgs e)
        {
            GetImages(e);
        }

        protected void OnImageReceived(OnImageReceivedBitmapEventArgs img)
        {

            // Only sensor IDs 0 (left) and 1 (right) are forwarded; images with any other ID are
            // dropped.
            if (img.SensorID == 0)
            {  //left
                if (ImageProcessed1 != null)
                    ImageProcessed1(this, img);
              
            }
            else if (img.SensorID == 1)
            {   //right 
                if (ImageProcessed2 != null)
                    ImageProcessed2(this, img);
            }
        }



        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed1;
        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed2;

        public void GetImages(OnImageReceivedBitmapEventArgs img)
        {
            OnImageReceived(img);
        }
     
        public Ralveto.Algorithms.AutomaticExposureControlHardware AutomaticExpControl(int manId)
        {
            return provider.AutomaticExpControl(manId);
        }
       
        #region ICameraDataProvider Members


        /// <summary>
        /// These events are passed straight through, so handlers are attached to the provider and
        /// see the provider as sender, not this wrapper.
        /// </summary>
        public event EventHandler<ImageReceivedEventArgs> ImageTransaction
        {
            add { provider.ImageTransaction += value; }
            remove { provider.ImageTransaction -= value; }
        }

        public event EventHandler<OnImageReceivedBitmapEventArgs> ImageProcessed
        {
            add { provider.ImageProcessed += value; }
            remove { provider.ImageProcessed -= value; }
        }

        public event EventHandler<OnExceptionEventArgs> Exception
        {
            add { provider.Exception += value; }
            remove { provider.Exception -= value; }
        }

        public bool IsCapturing
        {
            get { return provider.IsCapturing; }
        }

        public bool IsConnected
        {
            get { return provider.IsConnected; }
        }

        public int ReadRegister(IRegisterPayload payload)
        {
            return provider.ReadRegister(payload);
        }


        public void StartCapture()
        {
            provider.StartCapture();
        }

        public void StopCapture()
        {
            provider.StopCapture();
        }

        public void WriteRegister(IRegisterPayload payload)
        {
            provider.WriteRegister(payload);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposing releases the provider that was created in the constructor; the wrapper holds
        /// no other resources.
        /// </summary>
        public void Dispose()
        {
            provider.Dispose();
        }

        #endregion

        public void SetPatternSource(NanEye.PatternGeneratorSource.PatternType pattern)
        {
            provider.SetPatternSource(pattern);
        }

        public void SetAutomaticExpControl(List<Ralveto.Algorithms.AutomaticExposureControlHardware> aecList)
        {
            provider.SetAutomaticExpControl(aecList);
        }


        /// <summary>
        /// Interrupt Event
        /// </summary>
        public event EventHandler<InterruptEventArgs> Interrupt;
    }
}
