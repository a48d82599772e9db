/*
 * Checks two mailslot objects with the same name. The first to Connect owns the slot, and a second
 * Connect fails, yet the second can still write to it. Only the "dicomdashboard|folder" message
 * should raise the upload event, passing the text after the bar.
 */
using System;
using System.Collections.Concurrent;
using DalsaTro.AppClass;
using Xunit;

namespace Tests
{
    public class MailSlotTests
    {
        [Fact]
        public void RunningCopy_TakesTheFolderFromTheDashboard_OnlyFromThatMessage()
        {
            string name = @"\\.\mailslot\DalsaTroTest" + Guid.NewGuid().ToString("N");
            BlockingCollection<string> folders = new BlockingCollection<string>();
            csMailSlot running = new csMailSlot(name);
            running.UploadImagesFromSpecificFolder += folders.Add;
            csMailSlot second = new csMailSlot(name);
            try
            {
                Assert.True(running.Connect());
                Assert.False(second.Connect());
                Assert.True(second.WriteMailslot("secondinstance"));
                Assert.True(second.WriteMailslot("a|b|c"));
                Assert.True(second.WriteMailslot(@"dicomdashboard|C:\Studies\Today"));

                string folder;
                // Waits up to 10 seconds for the event; the earlier messages were written first,
                // so an event from them would already be queued and Assert.Empty would fail.
                Assert.True(folders.TryTake(out folder, TimeSpan.FromSeconds(10)));
                Assert.Equal(@"C:\Studies\Today", folder);
                Assert.Empty(folders);
            }
            finally
            {
                second.Close();
                running.Close();
            }
        }
    }
}
