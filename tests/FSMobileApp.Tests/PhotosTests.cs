/*
 * Drives the photo pages through their view models' commands, then checks the result both on
 * screen and in the server's attachment set. OpenNew signs bob in and creates a work order. When
 * names are given, it posts those photos straight to the server with the description "Before"
 * before opening the details page. OpenImages then reaches the images page for existing photos,
 * and OpenAdd reaches the add page when there are none. Photo writes each file into a fresh
 * folder, and PickFromGallery and TakePicture queue those files on the headless device before the
 * command that reads them. ServerPhotos filters the server's attachments by work ticket for the
 * assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using EvleLio.Utils;
using FSMobileApp.Host;
using FSMobileApp.Services.Configuration;
using FSMobileApp.ViewModels;
using FSMobileApp.ViewModels.Base;
using FSMobileApp.Views;
using Newtonsoft.Json.Linq;
using Xunit;
using static FSMobileApp.Tests.WorkOrderSteps;

namespace FSMobileApp.Tests
{
    /// <summary>
    /// Photos of a work order, from Work order details → Images: the photos shown, new ones
    /// from the gallery or the camera uploaded (POST uploadfiles, queued offline), a description
    /// edited (PATCH workorder/attachment), a photo deleted, the full-screen view. Each test works
    /// on a work order of bob's made for it.
    /// </summary>
    [Collection("app")]
    public class PhotosTests : IDisposable
    {
        /// <summary>
        /// Decoded once and shared, so every photo file written by Photo and every upload in
        /// OpenNew carries these same bytes; the tests tell photos apart only by file name.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAwAAAAMCAIAAADZF8uwAAAAiUlEQVR4nIXMkQLAIBQF0AvRIApGwWgwCkbBKBjF8Tgex3Ecj+PxOB7H42if8M4HHAAQQszzrLW21h7HcZ5njDHnXEp5nud9XwzDIKVUShljnHPe+xBCSum6rvu+a62tNbr5vg9k03sH2TDGQDacc5DNOI4gm2maQDbLsoBs1nUF2WzbBrLZ9/0H4JzacZjUm5cAAAAASUVORK5CYII=");

        /// <summary>
        /// The app host shared by the "app" collection and injected by xUnit; tests use it to sign
        /// in, open pages, wait for a page and read the page shown.
        /// </summary>
        private readonly AppFixture fixture;

        public PhotosTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so ReleaseCreated
        /// runs once after every test, whether the test passed or failed.
        /// </summary>
        public void Dispose() => ReleaseCreated();

        /// <summary>A photo file on the device.</summary>
        private static string Photo(string name)
        {
            // A new GUID-named folder on each call lets two photos share a name without clashing,
            // and it keeps the file name, which the tests compare, exactly as given.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fsmobile-photos", Guid.NewGuid().ToString("N"))).FullName;
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, Png);
            return path;
        }

        /// <summary>
        /// Matches WorkTicketID against Guid.ToString(), the lower-case hyphenated form, and reads
        /// the set afresh on each call, so callers can poll it with WaitFor while an upload is
        /// still in flight.
        /// </summary>
        private static JObject[] ServerPhotos(Guid ticketId) =>
            ServerSet("workorderattachments").OfType<JObject>().Where(a => (string)a["WorkTicketID"] == ticketId.ToString()).ToArray();

        /// <summary>A new work order, with photos already uploaded to it when named; its details page.</summary>
        private WorkOrderDetailsViewModel OpenNew(params string[] photos)
        {
            // Signing in and setting up must come first, because the upload below reads bob's
            // token from the configuration service.
            fixture.SignInAndSetUp("bob", "bob123");
            var number = NewWorkOrder(AlvarezSite, new[] { Line(Diagnostic, "Diagnostic fee", 89) });
            if (photos.Length > 0)
            {
                // These photos skip the app's add page and go straight to the server, so the
                // images page finds them attached on its first load.
                var id = (string)ServerWorkOrder(number)["ID"];
                using (var client = new HttpClient())
                using (var form = new MultipartFormDataContent())
                {
                    // Every photo is a part named "files" in one multipart request, so all of them
                    // get the same description, "Before".
                    foreach (var photo in photos)
                        form.Add(new ByteArrayContent(Png), "files", photo);
                    var request = new HttpRequestMessage(HttpMethod.Post, Api + "uploadfiles?workTicketId=" + id + "&description=Before") { Content = form };
                    // TryAddWithoutValidation sends the stored token as the raw Authorization
                    // value, without the header parser checking its format.
                    request.Headers.TryAddWithoutValidation("Authorization", ViewModelLocator.Resolve<IConfigurationService>().UserInfo.Token);
                    Assert.True(client.Send(request).IsSuccessStatusCode);
                }
            }
            return fixture.OpenDetails("bob", "bob123", number);
        }

        private ImagesViewModel OpenImages(WorkOrderDetailsViewModel details)
        {
            details.ImagesCommand.Execute(null);
            var images = fixture.WaitForPage<ImagesView, ImagesViewModel>();
            // The page loads asynchronously, so this waits for at least one carousel item and for
            // IsBusy to clear; it therefore only succeeds for a work order that already has
            // photos.
            Assert.True(AppFixture.WaitFor(() => images.AttachmentsForCarousel?.Count > 0 && !images.IsBusy));
            return images;
        }

        /// <summary>Images with none on the work order yet: the add page.</summary>
        private AddImagesViewModel OpenAdd(WorkOrderDetailsViewModel details)
        {
            // On a work order with no photos, the same ImagesCommand lands on the add page
            // instead; Files turning non-null marks that page as initialised.
            details.ImagesCommand.Execute(null);
            var add = fixture.WaitForPage<AddImagesView, AddImagesViewModel>();
            Assert.True(AppFixture.WaitFor(() => add.Files != null));
            return add;
        }

        /// <summary>A photo taken: the camera page's camera takes the file queued, then OK.</summary>
        private void TakePicture(AddImagesViewModel add, string path)
        {
            // The file is queued before the camera page opens, because the headless camera hands
            // over what is queued when the picture is taken.
            HeadlessDevices.QueueCameraFile(path);
            add.PictureOptionCommand.Execute(null);
            add.TakePictureCommand.Execute(null);
            var camera = fixture.WaitForPage<ImageCaptureView, ImageCaptureViewModel>();
            // The capture page must report CameraVisibility false, with the queued file taken,
            // before the selection is confirmed.
            Assert.False(camera.CameraVisibility);
            camera.ImageSelectionCommand.Execute(null);
            // The test knows it is back when the shown page is bound to this same add view model,
            // so the files picked earlier are still in its list.
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage.BindingContext == add));
        }

        private static void PickFromGallery(AddImagesViewModel add, params string[] paths)
        {
            // All files are queued before the gallery opens, so a single pick delivers every one
            // of them to the add page.
            foreach (var path in paths)
                HeadlessDevices.QueueGalleryFile(path);
            add.PictureOptionCommand.Execute(null);
            add.OpenGalleryCommand.Execute(null);
        }

        /// <summary>Offline: a photo picked from the gallery and saved, back on the details page.</summary>
        private void SaveOfflinePhoto(WorkOrderDetailsViewModel details, string name)
        {
            // Offline stays switched on after this helper returns, so callers must switch it back
            // off, as the tests do in finally.
            Offline(true);
            var add = OpenAdd(details);
            PickFromGallery(add, Photo(name));
            Assert.True(AppFixture.WaitFor(() => add.Files.Count == 1));
            add.SaveCommand.Execute(null);
            // Waiting for the details page keeps the next navigation from starting while the save
            // is still leaving the add page.
            fixture.WaitForPage<WorkOrderDetailsView, WorkOrderDetailsViewModel>();
        }

        // ------------------------------------------------------------------ view and add

        [Fact]
        public void PhotosFromTheGalleryAndTheCameraAreUploadedAndShown()
        {
            // The new work order has no photos yet, so ImagesCommand opens the add page.
            var details = OpenNew();
            var add = OpenAdd(details);

            PickFromGallery(add, Photo("boiler.png"));
            Assert.True(AppFixture.WaitFor(() => add.Files.Count == 1));
            TakePicture(add, Photo("valve.png"));
            // TakePicture has already waited for the return to the add page, so the second file is
            // in Files without any polling.
            Assert.Equal(2, add.Files.Count);
            add.Description = "Leak at the drain valve";
            add.SaveCommand.Execute(null);

            fixture.WaitForPage<WorkOrderDetailsView, WorkOrderDetailsViewModel>();
            var images = OpenImages(details);
            Assert.Equal(2, images.AttachmentsCount);
            // Both lists are sorted by name, since neither the carousel nor the server set is
            // assumed to keep the order in which photos were added.
            Assert.Equal(new[] { "boiler.png", "valve.png" }, images.AttachmentsForCarousel.Select(f => f.FileName).OrderBy(n => n));
            var saved = ServerPhotos(details.TicketID);
            Assert.Equal(new[] { "boiler.png", "valve.png" }, saved.Select(a => (string)a["FileName"]).OrderBy(n => n));
            // The one description typed on the add page is saved on every photo uploaded with it.
            Assert.All(saved, a => Assert.Equal("Leak at the drain valve", (string)a["Description"]));
        }

        [Fact]
        public void OfflinePhotosAreKeptAndUploadedWhenBackOnline()
        {
            var details = OpenNew();
            try
            {
                SaveOfflinePhoto(details, "offline.png");
                // The photo shows from the device's copy, even though nothing has reached the
                // server yet.
                Assert.Equal(1, OpenImages(details).AttachmentsCount);
                // The local queue is read on the main thread; the SaveAttachments entry for this
                // ticket is the one expected to be sent once the connection returns.
                var queued = AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.Get(1));
                Assert.Contains(queued, t => t.WorkTicketID == details.TicketID && t.TransactionType == "SaveAttachments");
                Assert.Empty(ServerPhotos(details.TicketID));
            }
            finally
            {
                // Going back online in finally keeps a failed assertion from leaving later tests
                // offline; after that, the queued photo must reach the server with no further
                // command.
                Offline(false);
            }
            Assert.True(AppFixture.WaitFor(() => ServerPhotos(details.TicketID).Any(a => (string)a["FileName"] == "offline.png")));
        }

        [Fact]
        public void OfflinePhotosStayOnTheDeviceWhenTheServerCannotBeReached()
        {
            var details = OpenNew();
            try
            {
                SaveOfflinePhoto(details, "kept.png");
            }
            finally
            {
                // Going online inside ServerUnreachable makes the queue run while the upload
                // cannot succeed; the wait is for this ticket's SaveAttachments entry to be marked
                // processed.
                AppFixture.ServerUnreachable(() =>
                {
                    Offline(false);
                    Assert.True(AppFixture.WaitFor(() => AppFixture.OnMain(() => DataManager.Instance.OfflineTransactionService.Get(1))
                        .Any(t => t.WorkTicketID == details.TicketID && t.TransactionType == "SaveAttachments" && t.IsProcessed)));
                });
            }
            // After that failed attempt, the photo must still be among the device's offline
            // attachments for this ticket.
            Assert.Contains(AppFixture.OnMain(() => DataManager.Instance.OfflineAttachmentsService.GetAllWithChildren(x => x.WorkTicketID == details.TicketID)),
                a => a.FileName == "kept.png");
        }

        [Fact]
        public void NoMoreThanTwentyPhotosAreTakenAtOnce()
        {
            var details = OpenNew();
            var add = OpenAdd(details);
            // The expected alert text is the resource formatted with 20, the same limit the counts
            // below check.
            var limit = string.Format(AppResources.UploadLimitAlert, 20);
            // Clearing the last alert keeps AlertShown from matching an alert left over from an
            // earlier step or test.
            ForgetLastAlert();

            // Twenty-one files are picked at once, one over the limit: photo1 to photo20 are kept
            // and photo21 is dropped.
            PickFromGallery(add, Enumerable.Range(1, 21).Select(i => Photo($"photo{i}.png")).ToArray());

            Assert.True(AlertShown(limit));
            Assert.True(AppFixture.WaitFor(() => add.Files.Count == 20 && !add.IsBusy));
            Assert.DoesNotContain(add.Files, f => f.FileName == "photo21.png");
            ForgetLastAlert();
            // Once the page is at the limit, opening the picture options again raises the same
            // alert and leaves PictureOption false, so nothing more can be added.
            add.PictureOptionCommand.Execute(null);
            Assert.True(AlertShown(limit));
            Assert.False(add.PictureOption);
        }

        // ------------------------------------------------------------------ edit a description, delete, full screen

        [Fact]
        public void APhotosDescriptionIsEditedOnTheServer()
        {
            // The photo is uploaded through OpenNew, so it starts with the description "Before".
            var images = OpenImages(OpenNew("meter.png"));
            var photo = images.AttachmentsForCarousel.Single();
            Assert.Equal("Before", photo.Description);

            images.EditCommand.Execute(photo);
            var edit = fixture.WaitForPage<SingleImageEditView, SingleImageEditViewModel>();
            Assert.True(AppFixture.WaitFor(() => !edit.IsIndicatorBusy));
            // EditCommand opens the single-image page as editable; the full-screen test opens the
            // same page read-only through ExpandImageCommand.
            Assert.True(edit.IsEditable);
            edit.Attachment.Description = "Gas meter reading";
            edit.SaveCommand.Execute(null);

            // Saving returns to the images page, and the view model is read again from the page
            // now shown.
            images = fixture.WaitForPage<ImagesView, ImagesViewModel>();
            Assert.True(AppFixture.WaitFor(() => images.AttachmentsForCarousel?.SingleOrDefault()?.Description == "Gas meter reading"));
            Assert.Equal("Gas meter reading", (string)ServerPhotos(images.TicketID).Single()["Description"]);
        }

        [Fact]
        public void ADeletedPhotoLeavesTheWorkOrder()
        {
            var images = OpenImages(OpenNew("old.png", "new.png"));
            Assert.Equal(2, images.AttachmentsCount);
            // The delete asks for confirmation, and the queued yes answers it.
            UserDialogs.QueueConfirmAnswer(true);

            images.DeleteCommand.Execute(images.AttachmentsForCarousel.Single(f => f.FileName == "old.png"));

            Assert.True(AppFixture.WaitFor(() => images.AttachmentsCount == 1 && !images.IsBusy));
            Assert.Equal("new.png", images.AttachmentsForCarousel.Single().FileName);
            var saved = ServerPhotos(images.TicketID);
            // On the server the deleted photo's record remains with IsDeleted true, while the
            // other photo keeps false.
            Assert.True((bool)saved.Single(a => (string)a["FileName"] == "old.png")["IsDeleted"]);
            Assert.False((bool)saved.Single(a => (string)a["FileName"] == "new.png")["IsDeleted"]);
        }

        [Fact]
        public void APhotoOpensFullScreenAndSwipesToTheNext()
        {
            var images = OpenImages(OpenNew("first.png", "second.png"));
            // This is whichever item the carousel lists first; with two photos, its last item is
            // the other one.
            var first = images.AttachmentsForCarousel.First();

            images.ExpandImageCommand.Execute(first);
            var full = fixture.WaitForPage<SingleImageEditView, SingleImageEditViewModel>();
            Assert.True(AppFixture.WaitFor(() => !full.IsIndicatorBusy));
            Assert.False(full.IsEditable);
            Assert.Equal(first.FileName, full.Attachment.FileName);
            // SwipeRightCommand moves to the next attachment, which with two photos is the
            // carousel's last item.
            full.SwipeRightCommand.Execute(null);

            Assert.True(AppFixture.WaitFor(() => full.Attachment.FileName == images.AttachmentsForCarousel.Last().FileName));
        }
    }
}
