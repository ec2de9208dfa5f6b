/*
 * Runs as a periodic background task that, while a user with a company is signed in, downloads
 * remote images and attachments for locally stored records and saves them on the device. StartJob
 * checks the session first, then walks six record kinds in a fixed order, one download at a time.
 * Each per-kind method follows the same path. It reads records from DataManager and keeps those
 * with a non-empty remote path and IsImageStored false. It passes each path to ProcessImage and
 * writes the returned local path back with UpdateImagePath. One shared HttpClient bounds every
 * request to 15 seconds.
 */
using FSMobileApp.Helpers;
using FSMobileApp.Services.Configuration;
using FSMobileApp.Services.Logger;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using EvleLio.Entity.FS;
using EvleLio.Entity.FS.Estimate;
using EvleLio.Utils;
using Matcha.BackgroundService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FSMobileApp.BackgroundService
{
    /// <summary>
    /// Implements IPeriodicTask through Interval and StartJob. Each instance owns one HttpClient
    /// that every download it makes goes through.
    /// </summary>
    public class DownloadAppResourceService : IPeriodicTask
    {
       /// <summary>
       /// Per-request limit in seconds. A request still running after 15 seconds throws, is caught
       /// in DownloadImageAsync and yields null, so one slow server holds a record for at most this
       /// long.
       /// </summary>
       const int _downloadImageTimeoutInSeconds = 15;
        /// <summary>
        /// Created once per instance and reused for every request, so the Timeout set here applies
        /// to all downloads in every run.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(_downloadImageTimeoutInSeconds) };

        /// <summary>
        /// The seconds value is turned once into Interval; for example, 300 gives a five-minute
        /// period.
        /// </summary>
        public DownloadAppResourceService(int seconds)
        {
            Interval = TimeSpan.FromSeconds(seconds);
        }

        public TimeSpan Interval { get; set; }

        /// <summary>
        /// Returns true on every path, including when it skips the run for lack of a session.
        /// </summary>
        public async Task<bool> StartJob()
        {
          
            Page page = null;
            // Only a NavigationPage exposes a root page to inspect. With any other MainPage, page
            // stays null and only the session check decides.
            if (Xamarin.Forms.Application.Current.MainPage is NavigationPage navigationPage)
            {
                page = navigationPage.RootPage;
            }
            var configurationService = ViewModelLocator.Resolve<IConfigurationService>();
            // The null-conditional chain treats a missing service, user or company alike as no
            // session. A login view at the navigation root also skips the run.
            if (configurationService?.UserInfo?.Company == null || (page != null && page.GetType() == typeof(LoginView)))
            {
                Common.PrintMessage("DownloadAppResourceService >> StartJob >> User session does not exist.");
                return true;
            }
            Common.PrintMessage($"Downloading App Resource Service Started at {DateTime.Now.ToLongTimeString()}");
            // Kinds run one after another, and each method awaits every one of its downloads
            // before the next kind starts.
            await DownloadItemsImage();
            await DownloadCategoriesImage();
            await DownloadServiceItemsImage();
            await DownloadItemAttachments();
            await DownloadServiceAgreementItemImage();
            await DownloadServiceAgreementItemAttachments();
            Common.PrintMessage($"Downloading App Resource Service Ended at {DateTime.Now.ToLongTimeString()}");
            return true;
        }

        /// <summary>
        /// Returns the response body only for HTTP 200. No connection, any other status, or an
        /// exception (including the 15-second timeout) yields null. Exceptions are printed and
        /// tracked through ACTrackError with the method name.
        /// </summary>
        private async Task<byte[]> DownloadImageAsync(string imageUrl)
        {
            try
            {
                // Checked before each request, so no request is attempted while offline.
                if (!Utility.IsInternetConnected())
                {
                    return null;
                }
                // The using block disposes the response whether or not the body is read.
                using (var httpResponse = await _httpClient.GetAsync(imageUrl))
                {
                    // Only exactly 200 counts; another success code such as 204 still falls
                    // through to null.
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        return await httpResponse.Content.ReadAsByteArrayAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.PrintMessage("DownloadAppResourceService >> DownloadImageAsync: " + ex.Message);
                ViewModelLocator.Resolve<Services.Logger.ILogger>().ACTrackError(ex, new System.Collections.Generic.Dictionary<string, string> {
                                    { "Method", "DownloadAppResourceService >> DownloadImageAsync" } });
            }
            return null;
        }

        /// <summary>
        /// Returns the saved local path. It returns string.Empty when the download gave null or
        /// SaveFile returned null or empty. Callers treat empty as "leave the record unchanged".
        /// </summary>
        private async Task<string> ProcessImage(string imagePath, string folderName)
        {
            byte[] imgBytes = await DownloadImageAsync(imagePath);
            if (imgBytes != null)
            {
                // The file name is the current tick count plus .png, for example
                // 638000000000000000.png, whatever kind of file was downloaded.
                var fileName = Convert.ToString(DateTime.Now.Ticks);
                string filePath = DependencyService.Get<IFileUtility>().SaveFile(folderName, fileName + ".png", imgBytes);
                if (!string.IsNullOrEmpty(filePath))
                {
                    Common.PrintMessage($"Downloading App Resource >> {folderName} >> Image Path {filePath}");
                    return filePath;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Method to download item images
        /// </summary>
        public async Task DownloadItemsImage()
        {
            // Records with an empty ImagePath or IsImageStored true are skipped. A record whose
            // download failed is not updated, so it stays eligible on a later run.
            var items = await DataManager.Instance.ItemService.Get(1);
            // ToList takes a snapshot, so the updates made inside the loop do not change what is
            // iterated.
            List<Item> itemList = items.Where(x => !string.IsNullOrEmpty(x.ImagePath) && !x.IsImageStored).ToList();
            if (itemList.Any())
            {
                var i = 0;
                while (i < itemList.Count())
                {
                    // The folder is "ItemImages" on Android and ".ItemImages", with a leading dot,
                    // on other platforms.
                    string filePath = await ProcessImage(itemList[i].ImagePath, Device.RuntimePlatform == "Android" ? "ItemImages" : ".ItemImages");
                    // Only a non-empty path is written back, so a failed download leaves the
                    // record as it was.
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        await DataManager.Instance.ItemService.UpdateImagePath(itemList[i].ID, filePath);
                    }


                    i++;
                }
            }
        }

        /// <summary>
        /// Method to download category images
        /// </summary>
        public async Task DownloadCategoriesImage()
        {
            // Same flow as DownloadItemsImage for product categories, saved under the
            // ProductCategoryImages folder.
            var productCategories = await DataManager.Instance.ProductCategoryService.Get(1);
            List<ProductCategory> productCategoryList = productCategories.Where(x => !string.IsNullOrEmpty(x.ImagePath) && !x.IsImageStored).ToList();
            if (productCategoryList.Any())
            {
                var i = 0;
                while (i < productCategoryList.Count())
                {
                    string filePath = await ProcessImage(productCategoryList[i].ImagePath, Device.RuntimePlatform == "Android" ? "ProductCategoryImages" : ".ProductCategoryImages");
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        await DataManager.Instance.ProductCategoryService.UpdateImagePath(productCategoryList[i].ID, filePath);
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Method to download serviceitem images
        /// </summary>
        public async Task DownloadServiceItemsImage()
        {
            // Same flow for service items, saved under the ServiceItemImages folder.
            var serviceItems = await DataManager.Instance.ServiceItemService.Get(1);
            List<ServiceItem> serviceItemList = serviceItems.Where(x => !string.IsNullOrEmpty(x.ImagePath) && !x.IsImageStored).ToList();
            if (serviceItemList.Any())
            {
                var i = 0;
                while (i < serviceItemList.Count())
                {
                    string filePath = await ProcessImage(serviceItemList[i].ImagePath, Device.RuntimePlatform == "Android" ? "ServiceItemImages" : ".ServiceItemImages");
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        await DataManager.Instance.ServiceItemService.UpdateImagePath(serviceItemList[i].ID, filePath);
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Method to download item attachments
        /// </summary>
        public async Task DownloadItemAttachments()
        {
            var attachments = await DataManager.Instance.ItemAttachmentService.Get(1);
            // The remote address comes from AttachmentPath rather than ImagePath. The files share
            // the AttachmentImages folder with work order attachments.
            List<ItemAttachments> attachmentsList = attachments.Where(x => !string.IsNullOrEmpty(x.AttachmentPath) && !x.IsImageStored).ToList();
            if (attachmentsList.Any())
            {
                var i = 0;
                while (i < attachmentsList.Count())
                {
                    string filePath = await ProcessImage(attachmentsList[i].AttachmentPath, Device.RuntimePlatform == "Android" ? "AttachmentImages" : ".AttachmentImages");
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        await DataManager.Instance.ItemAttachmentService.UpdateImagePath(attachmentsList[i].ID, filePath);
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Method to download service agreement item images
        /// </summary>
        public async Task DownloadServiceAgreementItemImage()
        {
            var serviceAgreementItems = await DataManager.Instance.ServiceAgreementItemService.Get(1);
            // These item images go into the same folder as service agreement item attachments;
            // only their tick-based names keep them apart.
            List<ServiceAgreementItem> attachmentsList = serviceAgreementItems.Where(x => !string.IsNullOrEmpty(x.ImagePath) && !x.IsImageStored).ToList();
            if (attachmentsList.Any())
            {
                var i = 0;
                while (i < attachmentsList.Count())
                {
                    string filePath = await ProcessImage(attachmentsList[i].ImagePath, Device.RuntimePlatform == "Android" ? "ServiceAgreementItemAttachmentsFolder" : ".ServiceAgreementItemAttachmentsFolder");
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        await DataManager.Instance.ServiceAgreementItemService.UpdateImagePath(attachmentsList[i].ID, filePath);
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Method to download service agreement item Attachments
        /// </summary>
        public async Task DownloadServiceAgreementItemAttachments()
        {
            var serviceAgreementItemAttachments = await DataManager.Instance.ServiceAgreementItemAttachmentService.Get(1);
            // The remote address comes from FilePath; the files are saved in the shared service
            // agreement folder.
            List<ServiceAgreementItemAttachment> attachmentsList = serviceAgreementItemAttachments.Where(x => !string.IsNullOrEmpty(x.FilePath) && !x.IsImageStored).ToList();
            if (attachmentsList.Any())
            {
                var i = 0;
                while (i < attachmentsList.Count())
                {
                    string filePath = await ProcessImage(attachmentsList[i].FilePath, Device.RuntimePlatform == "Android" ? "ServiceAgreementItemAttachmentsFolder" : ".ServiceAgreementItemAttachmentsFolder");
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        await DataManager.Instance.ServiceAgreementItemAttachmentService.UpdateImagePath(attachmentsList[i].ID, filePath);
                    }

                    i++;
                }
            }
        }
        /// <summary>
        /// Method to download Estimate Attachments
        /// </summary>
        public async Task DownloadEstimateAttachments()
        {
            var EstimateAttachments = await DataManager.Instance.EstimateAttachmentService.Get(1);
            // Besides the usual filter, rows with IsPriceBook true are excluded.
            List<EstimateAttachment> attachmentsList = EstimateAttachments.Where(x => !string.IsNullOrEmpty(x.FilePath) && !x.IsImageStored && !x.IsPriceBook).ToList();
            if (attachmentsList.Any())
            {
                var i = 0;
                while (i < attachmentsList.Count())
                {
                    string filePath = await ProcessImage(attachmentsList[i].FilePath, Device.RuntimePlatform == "Android" ? "EstimateAttachmentImagesFolder" : ".EstimateAttachmentImagesFolder");
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        await DataManager.Instance.EstimateAttachmentService.UpdateImagePath(attachmentsList[i].ID, filePath);
                    }

                    i++;
                }
            }
        }
        /// <summary>
        /// Method to download WorkOrder Attachments
        /// </summary>
        public async Task DownloadWorkOrderAttachments()
        {
            var WorkOrderAttachments = await DataManager.Instance.WorkOrderAttachmentService.Get(1);
            // Work order attachments are saved in the AttachmentImages folder, the same one item
            // attachments use.
            List<EvleLio.Entity.FS.WorkOrderAttachmentLite> attachmentsList = WorkOrderAttachments.Where(x => !string.IsNullOrEmpty(x.FilePath) && !x.IsImageStored).ToList();
            if (attachmentsList.Any())
            {
                var i = 0;
                while (i < attachmentsList.Count())
                {
                    string filePath = await ProcessImage (attachmentsList[i].FilePath, Device.RuntimePlatform == "Android" ? "AttachmentImages" : ".AttachmentImages");
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        await DataManager.Instance.WorkOrderAttachmentService.UpdateImagePath(attachmentsList[i].ID, filePath);
                    }

                    i++;
                }
            }
        }
    }
}
