/*
 * Checks the text built for edge share notifications without the broker or database. It covers the
 * event formatter's substitution and size limit, the single and summary messages built by
 * EdgeDriveNotificationHelper, and their titles. FromParams rebuilds each message from its
 * template, so the tests also check that messageStr and messageParams agree.
 */
using ApiMsg;
using AppMgrCppSharp;
using EvEventManaged;
using Xunit;

namespace GALLANIX.MQ.Processor.Tests
{
    /// <summary>
    /// Carries no collection attribute, so it runs without ProgramFixture.
    /// </summary>
    public class NotificationTextTests
    {
        // The message's template with each of its messageParams put in its place.
        private static string FromParams(ShareNotificationMsg msg)
        {
            string text = CV_MSGS_Texts.Templates[(CV_MSGS)msg.messageId];
            foreach (var param in msg.messageParams)
            {
                // Replaces every occurrence, so a name that appears twice in the template is
                // filled twice.
                text = text.Replace(param.name, param.value);
            }
            return text;
        }

        [Fact]
        public void EventFormatterPutsEachPushedValueInItsPlaceWithinSize()
        {
            var formatter = new EVEventCppSharp();
            string text = null;
            formatter.push(3);
            formatter.push("Team");
            // Values are pushed in placeholder order, count first and then share name; size 1024
            // leaves room for the whole text.
            formatter.evPrintf((uint)CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_MOVE_SUMMARY, ref text, 1024, 0);
            Assert.Equal("3 folders were moved in Team.", text);

            // The second text starts with a.txt, so the values pushed before the first evPrintf
            // are not reused.
            formatter.push("a.txt");
            formatter.push("docs");
            formatter.push("bob");
            formatter.push("Team");
            // Size 10 cuts the output to its first ten characters, "File a.txt".
            formatter.evPrintf((uint)CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_MOVE, ref text, 10, 0);
            Assert.Equal("File a.txt", text);
        }

        [Fact]
        public void CreatedFolderAndFileGetTheirOwnMessages()
        {
            // When a display name is given, it appears instead of the user name.
            var folder = EdgeDriveNotificationHelper.GetShareNotificationMsg(new EdgeActivity { type = EdgeActivityType.CreateFolder, fileName = "Plans", userName = "bob", userDisplayName = "Bob Smith" }, "Team");
            Assert.Equal("Folder Plans was created by Bob Smith in Team.", folder.messageStr);
            Assert.Equal((int)CV_MSGS.CV_MSGS_ED_ACTIVITY_FOLDER_CREATED, folder.messageId);
            Assert.Equal(folder.messageStr, FromParams(folder));

            // Without a display name, the user name appears.
            var file = EdgeDriveNotificationHelper.GetShareNotificationMsg(new EdgeActivity { type = EdgeActivityType.CreateFile, fileName = "a.txt", userName = "bob" }, "Team");
            Assert.Equal("File a.txt was added by bob in Team.", file.messageStr);
            Assert.Equal((int)CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_ADDED, file.messageId);
            Assert.Equal(file.messageStr, FromParams(file));
        }

        [Fact]
        public void SummaryRendersCountAndShareButOneItemGetsTheSingleMessage()
        {
            var activity = new EdgeActivity { type = EdgeActivityType.CreateFile, fileName = "a.txt", userName = "bob" };
            // With summary set and count 3, the summary message gives the count and share name but
            // no file or user.
            var summary = EdgeDriveNotificationHelper.GetShareNotificationMsg(activity, "Team", true, 3);
            Assert.Equal("3 files were added in Team.", summary.messageStr);
            Assert.Equal((int)CV_MSGS.CV_MSGS_ED_ACTIVITY_FILE_ADDED_SUMMARY, summary.messageId);
            Assert.Equal(summary.messageStr, FromParams(summary));

            // A summary of a single item falls back to the single-item message.
            var one = EdgeDriveNotificationHelper.GetShareNotificationMsg(activity, "Team", true, 1);
            Assert.Equal("File a.txt was added by bob in Team.", one.messageStr);
        }

        [Fact]
        public void RenamedFileAndFolderGetTheirOwnTitles()
        {
            var file = new EdgeActivity { type = EdgeActivityType.Rename };
            var folder = new EdgeActivity { type = EdgeActivityType.RenameFolder };
            // The title depends on both file versus folder and single versus summary option.
            Assert.Equal("File renamed", EdgeDriveNotificationHelper.GetShareNotificationTitleString(file, NotificationOption.Single));
            Assert.Equal("Files renamed", EdgeDriveNotificationHelper.GetShareNotificationTitleString(file, NotificationOption.Summary));
            Assert.Equal("Folder renamed", EdgeDriveNotificationHelper.GetShareNotificationTitleString(folder, NotificationOption.Single));
            Assert.Equal("Folders renamed", EdgeDriveNotificationHelper.GetShareNotificationTitleString(folder, NotificationOption.Summary));
        }
    }
}
