/*
 * End-to-end tests that open the customer page of work order WO-1001 with a test login and drive
 * that job site's history, attachment and service-agreement screens through their view-model
 * commands, then assert on the view model shown next. Every test starts from ChenResidence, and
 * the agreement tests go on through Agreements, which waits for the tile list to load. Opened
 * documents are checked by their first four bytes through Head. Being in the xUnit "app"
 * collection, these tests share one AppFixture and don't run in parallel with other tests in that
 * collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using FSMobileApp.Models.Ticket;
using FSMobileApp.ViewModels;
using Xunit;

namespace FSMobileApp.Tests
{
    /// <summary>
    /// The job site's past: work-order history with its invoices, the attachments of its
    /// other work orders, and its service agreements with their history, print, attachments and equipment.
    /// </summary>
    [Collection("app")]
    public class JobSiteTests
    {
        /// <summary>
        /// Work ticket id the PDF upload test attaches its file to; the upload only shows among the
        /// job site attachments if it belongs to a listed work order of this site.
        /// </summary>
        private const string FallTuneUp = "20000000-0000-4000-8000-000000000090";

        private readonly AppFixture fixture;

        public JobSiteTests(AppFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Every test starts here: the dashboard is opened afresh and the ticket numbered WO-1001
        /// is opened, giving its customer info view model.
        /// </summary>
        private CustomerInfoViewModel ChenResidence()
        {
            var dashboard = DashboardSteps.Dashboard(fixture, "alice", "alice123");
            return DashboardSteps.Open(fixture, dashboard, t => t.TicketNumber == "WO-1001");
        }

        private ServiceAgreementTileViewModel Agreements()
        {
            ChenResidence().ServiceAgreementsViewCommand.Execute(null);
            var tiles = DashboardSteps.Shown<ServiceAgreementTileViewModel>(fixture);
            // The list fills asynchronously and may be null until then, which ?. turns into a
            // false check; WaitFor gives false on timeout, so the assert fails instead of the test
            // reading an empty list.
            Assert.True(AppFixture.WaitFor(() => tiles.ServiceAgreementsList?.Count > 0));
            return tiles;
        }

        /// <summary>
        /// Reads one block of up to four bytes from the stream's current position and decodes it as
        /// ASCII, so a PDF yields "%PDF".
        /// </summary>
        private static string Head(Stream stream)
        {
            var bytes = new byte[4];
            stream.Read(bytes, 0, 4);
            return Encoding.ASCII.GetString(bytes);
        }

        [Fact]
        public void WorkOrderHistoryListsTheSitesOtherWorkOrdersAndOpensTheInvoice()
        {
            ChenResidence().WorkOrderHistoryViewCommand.Execute(null);
            var history = DashboardSteps.Shown<WorkOrderHistoryViewModel>(fixture);
            // Assert.Single fails on zero matches and on more than one, so WO-0990 must appear
            // exactly once.
            var fall = Assert.Single(history.WorkOrderHistoryItems, i => i.WorkTicketNo == "WO-0990");
            // The site's history leaves out the work order it was opened from.
            Assert.DoesNotContain(history.WorkOrderHistoryItems, i => i.WorkTicketNo == "WO-1001");
            Assert.Equal("Fall furnace tune-up (Gold plan visit).", fall.Issue);

            history.OpenPopUpCommand.Execute(fall);
            // The action is chosen by its Title alone, matched against the app's resource string.
            history.SelectedActionCommand.Execute(new RadioStaticList { Title = AppResources.ViewPDFTitle });

            var pdf = DashboardSteps.Shown<PdfViewerViewModel>(fixture);
            Assert.Equal("WO-0990", pdf.NavTitle);
            Assert.Equal("%PDF", Head(pdf.ContentStream));
        }

        [Fact]
        public void AJobSiteImageOpensFullScreen()
        {
            ChenResidence().JobSiteImagesCommand.Execute(null);
            var images = DashboardSteps.Shown<JobSiteImagesViewModel>(fixture);
            var photo = Assert.Single(images.JobSiteAttachments, a => a.FileName == "filter-installed.png");
            Assert.Equal("WO-0990", photo.WorkTicketNo);
            Assert.DoesNotContain(images.JobSiteAttachments, a => a.WorkTicketNo == "WO-1001");

            images.OpenPopUpCommand.Execute(photo);
            images.SelectedActionCommand.Execute(new RadioStaticList { Title = AppResources.ViewEquipment });

            // The popup opens later, so the test waits for it, then checks the carousel is
            // positioned on the chosen photo.
            Assert.True(AppFixture.WaitFor(() => images.ItemDetailPopup));
            Assert.Same(photo, images.AttachmentsForCarousel[images.PositionIndex]);
        }

        [Fact]
        public void AJobSitePdfOpensInTheViewer()
        {
            var info = ChenResidence();
            // A fresh name per run keeps the Single lookup from also matching reports uploaded by
            // earlier runs, e.g. "report-3f9a1c.pdf" from the first six hex digits of a GUID.
            var name = "report-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".pdf";
            var upload = new MultipartFormDataContent { { new ByteArrayContent(Encoding.ASCII.GetBytes("%PDF-1.4 tune-up report")), "file", name } };
            DashboardSteps.Api(HttpMethod.Post, $"uploadfiles?workTicketId={FallTuneUp}&description=Report", content: upload);
            info.JobSiteImagesCommand.Execute(null);
            var images = DashboardSteps.Shown<JobSiteImagesViewModel>(fixture);
            var report = Assert.Single(images.JobSiteAttachments, a => a.FileName == name);

            images.OpenPopUpCommand.Execute(report);
            // The same action that shows an image in the carousel sends a PDF attachment to the
            // PDF viewer.
            images.SelectedActionCommand.Execute(new RadioStaticList { Title = AppResources.ViewEquipment });

            var pdf = DashboardSteps.Shown<PdfViewerViewModel>(fixture);
            Assert.Equal(name, pdf.NavTitle);
            Assert.Equal("%PDF", Head(pdf.ContentStream));
        }

        [Fact]
        public void TheSitesAgreementIsShownAsATile()
        {
            var tiles = Agreements();

            var gold = Assert.Single(tiles.ServiceAgreementsList);
            Assert.Equal("SA-3001", gold.AgreementID);
            tiles.FeaturesCommand.Execute(gold);
            Assert.True(tiles.FeaturePopup);
            // FeaturesCommand and NoteCommand both write PopUpText, so each value is checked
            // before the next command replaces it.
            Assert.Equal("Spring A/C check and fall furnace tune-up; 15% off repairs", tiles.PopUpText);
            tiles.NoteCommand.Execute(gold);
            Assert.True(tiles.IsOpenPopup);
            Assert.Equal("Two visits a year", tiles.PopUpText);

            // Both back presses are queued on the main thread; the test expects them together to
            // end on the customer info page.
            AppFixture.OnMain(async () => { tiles.BackPressedCommand.Execute(null); tiles.BackPressedCommand.Execute(null); });
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage is FSMobileApp.Views.CustomerInfoView));
            // Pumps the main thread for two seconds, and passes only if the page stays on customer
            // info the whole time.
            Assert.False(FSMobileApp.Host.Program.MainThread.Pump(() => !(fixture.ShownPage is FSMobileApp.Views.CustomerInfoView), TimeSpan.FromSeconds(2)));
        }

        [Fact]
        public void AgreementHistoryListsTheAgreementsAndPrintsOne()
        {
            var tiles = Agreements();
            tiles.ViewHistoryCommand.Execute(null);
            var history = DashboardSteps.Shown<ServiceAgreementHistoryViewModel>(fixture);
            var gold = Assert.Single(history.ServiceAgreementHistorys);
            Assert.Equal("SA-3001", gold.AgreementID);
            Assert.Equal("Active", gold.AgreementStatus);

            history.OpenPopUpCommand.Execute(gold);
            history.SelectedActionCommand.Execute(new RadioStaticList { Title = AppResources.ViewPDFTitle });

            var pdf = DashboardSteps.Shown<PdfViewerViewModel>(fixture);
            Assert.Equal("SA-3001", pdf.NavTitle);
            Assert.Equal("%PDF", Head(pdf.ContentStream));
        }

        [Fact]
        public void AnAgreementsAttachmentIsDownloadedAndOpened()
        {
            var tiles = Agreements();
            tiles.DocumentCommand.Execute(tiles.ServiceAgreementsList[0]);
            var attachments = DashboardSteps.Shown<ServiceAgreementAttachmentsViewModel>(fixture);
            var terms = Assert.Single(attachments.ServiceAgreementAttachments);
            Assert.Equal("gold-plan-terms.pdf", terms.FileName);

            // Runs the open action while capturing console output until a line containing "Open
            // document: " is written, and returns the captured text.
            var written = DashboardSteps.Console(() =>
            {
                attachments.OpenPopUpCommand.Execute(terms);
                attachments.SelectedActionCommand.Execute(new RadioStaticList { Title = AppResources.ViewEquipment });
            }, text => text.Contains("Open document: "));

            // The attachment is expected to be saved under the app data directory's Downloads
            // folder with its own file name.
            var path = Path.Combine(FSMobileApp.Host.Program.DataDirectory, "Downloads", "gold-plan-terms.pdf");
            Assert.Contains("Open document: " + path, written);
            Assert.Equal("%PDF", Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, 4));
            // The busy flag must be cleared once the download and open finish.
            Assert.False(attachments.IsBusy);
        }

        [Fact]
        public void AnAgreementsCoveredEquipmentIsListed()
        {
            var tiles = Agreements();
            tiles.EquipmentCommand.Execute(tiles.ServiceAgreementsList[0]);

            // Equipment loads asynchronously, so the test waits for the shown page's binding
            // context to be the equipment view model holding both items.
            Assert.True(AppFixture.WaitFor(() => fixture.ShownPage.BindingContext is ServiceAgreementEquipmentViewModel e && e.Equipments?.Count == 2));
            var covered = (ServiceAgreementEquipmentViewModel)fixture.ShownPage.BindingContext;
            // Sorting the model numbers makes the comparison independent of the order the server
            // returns them in.
            Assert.Equal(new[] { "4TTR4030L1000A", "59SC5A080S17" }, covered.Equipments.Select(e => e.ModelNumber).OrderBy(m => m));
            Assert.All(covered.Equipments, e => Assert.True(e.IsPreviouslyLinked));
            Assert.False(covered.IsNoRecords);
        }
    }
}
