/*
 * Runs one import pass. It fetches pending estimates from the server, downloads each estimate's
 * photos and hands the estimate and photos to every enabled integrator. It then reports back
 * whether at least one integrator handled the estimate. Failed photo downloads are logged and
 * dropped, so integrators receive only the photos that arrived. JPEG photos are stamped, and
 * possibly resized, before being passed on. An exception from one integrator is logged and does
 * not stop the others.
 */
using System;
using System.Collections.Generic;
using DorneRen.Common;
using DorneRen.ImportLogic;
using CoreLibrary;

namespace DorneRen.Core
{
    /// <summary>					
    ///  Manage Estimate Collection / Iterations
    /// </summary>		
    public class BatchLoader
    {
        /// <summary> Processes Queried Estimates from the server</summary>
        public static bool ProcessEstimates()
        {
            try
            {
                List<Estimate> estimates = ImportHelpers.GetImporterData();
                // An empty list returns false before anything is logged. A pass that gets past
                // this check, or that catches and logs an exception, returns true.
                if (estimates.Count == 0) return false;
                
                foreach (Estimate est in estimates)
                {
                    List<PhotoObject> photos = DownloadPhotos(est);
                    bool processed = ProcessEstimate(est, photos);
                    // The processed state is reported per estimate, right after its integrators
                    // ran, so an exception on a later estimate does not undo reports already sent.
                    ImportHelpers.SetProcessedState(est.Id, processed);
                }
    
                LogHelper.LogVisual("Finished uploading" + Environment.NewLine, CoreLibrary.Log.LogLevel.Info, true);
            }
            catch (Exception err)
            {
                GlobalInst.VisualLogger.LogException(err);
                GlobalInst.RemoteLog.LogException(err);
            }
            return true;
        }

        private static bool ProcessEstimate(Estimate est, List<PhotoObject> photos)
        {
            // Becomes true if any enabled integrator finishes HandleEstimate without throwing. An
            // estimate with no enabled integrators therefore reports false.
            var estimateProcessed = false;
            var batchSystems = GetBatchSystems();
            foreach (var bs in batchSystems)
            {
                if (bs.IsEnabled())
                {
                    LogHelper.LogVisual(bs.GetName() + " processing started...");
                    try
                    {
                        bs.HandleEstimate(photos, est);
                        estimateProcessed = true; 
                    }
                    catch (Exception err)
                    {
                        GlobalInst.VisualLogger.LogException(err);
                        GlobalInst.RemoteLog.LogException(err);
                    }
                }
            }
            return estimateProcessed;
        }
        
        private static List<PhotoObject> DownloadPhotos(Estimate est)
        {
            LogHelper.LogVisual(Environment.NewLine + "Downloading image files...");
            // Capacity is the URL count, but failed downloads are skipped, so the list can be
            // shorter than PhotoUrls.
            var photos = new List<PhotoObject>(est.PhotoUrls.Length);
            foreach (string photoUrl in est.PhotoUrls)
            {
                var photoObject = DownloadImage(est, photoUrl);
                if (photoObject != null)
                {
                    photos.Add(photoObject);
                    LogHelper.LogVisual("Downloaded: " + photoObject.MediaName);
                }
            }
            return photos;
        }

        private static PhotoObject DownloadImage(Estimate est, string url)
        {
            try
            {
                var uri = new Uri(url);
                string mediaName = System.IO.Path.GetFileName(uri.LocalPath);
                string ext = System.IO.Path.GetExtension(mediaName).ToLowerInvariant().Replace(".", "");
                System.IO.MemoryStream stream = NetworkToolsAsync.DownloadStream(url).Result;
                
                if (ext == "jpg" || ext == "jpeg")
                {
                    string stampStr = ImageProcessing.CreateImageStamp(est);
                    stream = ImageProcessing.ImageTransforms(stream, stampStr);
                }

                return new PhotoObject() { MediaName = mediaName, Data = stream, Ext = ext };
            }
            catch (Exception err)
            {
                GlobalInst.VisualLogger.LogException(err, false, "URL: " + url);
                GlobalInst.RemoteLog.LogException(err);
                return null;
            }
        }
        
        /// <summary>
        /// A fresh set of integrators is created for each estimate. This fixed order is the order
        /// in which they run and log their start.
        /// </summary>
        private static List<IBatchSystem> GetBatchSystems()
        {
            return new List<IBatchSystem>
                       {
                           new AqIntegrator(),
                           new PpgIntegrator(),
                           new QpIntegrator(),
                           new EqIntegrator(),
                           new CqIntegrator(),
                           new FqIntegrator(), 
                           new QuotimIntegrator(),
                           new SamIntegrator(),
                           new MiscIntegrator()
                       };
        }
    }
}
