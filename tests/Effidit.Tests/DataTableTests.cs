/*
 * Saves three local tables (own texts, ignored errors, own words) into a fresh temp directory and
 * loads each into a new instance, checking that the data survives and the lookups work.
 * TextCollection and ManagedWordTable drop Adds until SetDataReady(true), while instances built
 * with true accept them at once. Records are keyed by StringUtil.TextKey of their text, so updates
 * and finds pass that key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Effidit.Tests
{
    /// <summary>The local tables, saved through TransactionDataBlock and read back.</summary>
    public class DataTableTests
    {
        /// <summary>
        /// A unique directory per call keeps tests from reading each other's saved files.
        /// </summary>
        private static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "effidit_tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void OwnTextLibrarySavesAndReadsBackByTag()
        {
            string dir = NewDir();
            // an add before the data is ready is ignored, one after it counts
            TextCollection texts = new TextCollection();
            texts.Add(new TextRecord { str = "x", tags = "#1" });
            // Size stays 0 because the collection was not marked ready when the record was added.
            Assert.Equal(0, texts.Size());
            texts.SetDataReady(true);
            texts.Add(TextCollection.ExampleSentences_Zh());
            texts.Add(new TextRecord { str = "Best regards", remarks = "mail", tags = "#7;closing" });
            Assert.True(texts.Save(dir, "my_text.dat"));

            TextCollection loaded = new TextCollection(true);
            Assert.True(loaded.Load(dir, "my_text.dat"));
            Assert.Equal(texts.Size(), loaded.Size());
            List<TextRecord> found = loaded.FindByTag("#7");
            Assert.Single(found);
            Assert.Equal("Best regards", found[0].str);
            Assert.Equal("mail", found[0].remarks);
            // The example sentences bring at least one record tagged "#0"; a tag that no record
            // holds gives null, not an empty list.
            Assert.NotEmpty(loaded.FindByTag("#0"));
            Assert.Null(loaded.FindByTag("#8"));

            // a tag changed in the manager is found at once
            TextRecord changed = new TextRecord { str = "Best regards", remarks = "mail", tags = "#9" };
            // Update finds the old record by the key of its old text, and the tag index is
            // refreshed with it, so "#7" no longer matches.
            loaded.Update(StringUtil.TextKey("Best regards"), changed);
            Assert.Equal("Best regards", Assert.Single(loaded.FindByTag("#9")).str);
            Assert.Null(loaded.FindByTag("#7"));

            // a second save keeps the earlier file as a fallback, and the newest data wins
            loaded.Add(new TextRecord { str = "See you", tags = "#8" });
            Assert.True(loaded.Save(dir, "my_text.dat"));
            TextCollection again = new TextCollection(true);
            Assert.True(again.Load(dir, "my_text.dat"));
            Assert.Single(again.FindByTag("#8"));

            // a record given no tags is added and indexed like one with empty tags
            int size = again.Size();
            again.Add(new TextRecord { str = "No tags" });
            Assert.Equal(size + 1, again.Size());
            // an edit whose text another record holds replaces that record
            again.Update(StringUtil.TextKey("Best regards"), new TextRecord { str = "See you", remarks = "mail", tags = "#9" });
            // Worked count: size is N before the untagged add, N+1 after it, and the edit folds
            // "Best regards" into the existing "See you" record, leaving N; the replaced record's
            // "#8" tag goes with it.
            Assert.Equal(size, again.Size());
            Assert.Equal("mail", again.Find(StringUtil.TextKey("See you")).remarks);
            Assert.Null(again.FindByTag("#8"));
        }

        [Fact]
        public void IgnoredErrorsSaveAndReadBack()
        {
            string dir = NewDir();
            ErrorIgnoreTable table = new ErrorIgnoreTable(true);
            ErrorIgnoreItem item = new ErrorIgnoreItem { offset = 2, len = 1, type = (int)ErrorActionType.ReplaceAction, target = "的" };
            // Offset 2 and length 1 mark the third character of the sentence, which the ignored
            // replacement would turn into "的".
            table.Add("我们地家", item);
            // an ignored deletion has no target
            table.Add("我们地家", new ErrorIgnoreItem { offset = 0, len = 1, type = (int)ErrorActionType.DeleteAction });
            Assert.True(table.Save(dir, "error_ignore.dat"));

            ErrorIgnoreTable loaded = new ErrorIgnoreTable(true);
            Assert.True(loaded.Load(dir, "error_ignore.dat"));
            ulong key = StringUtil.TextKey("我们地家");
            // Find matches offset, length, type and target together, so the same replacement at
            // offset 3 is not found, while the deletion is found with a null target.
            Assert.True(loaded.Find(key, new ErrorIgnoreItem { offset = 2, len = 1, type = (int)ErrorActionType.ReplaceAction, target = "的" }));
            Assert.False(loaded.Find(key, new ErrorIgnoreItem { offset = 3, len = 1, type = (int)ErrorActionType.ReplaceAction, target = "的" }));
            Assert.True(loaded.Find(key, new ErrorIgnoreItem { offset = 0, len = 1, type = (int)ErrorActionType.DeleteAction, target = null }));
        }

        [Fact]
        public void OwnWordsSaveAndSearchCaseInsensitively()
        {
            string dir = NewDir();
            ManagedWordTable words = new ManagedWordTable();
            words.Add(new ManagedWord { str = "x" });
            Assert.Equal(0, words.Size());
            words.SetDataReady(true);
            // "Effidit" and "EFFIDIT" differ only in case and count once, so three words give a
            // size of 2.
            words.Add(new List<ManagedWord> { new ManagedWord { str = "Effidit" }, new ManagedWord { str = "EFFIDIT" }, new ManagedWord { str = "AvalonEdit" } });
            Assert.Equal(2, words.Size());
            Assert.True(words.Save(dir, "words.dat"));

            ManagedWordTable loaded = new ManagedWordTable(true);
            Assert.True(loaded.Load(dir, "words.dat"));
            Assert.Equal(2, loaded.Size());
            // Only "AvalonEdit" contains "edit" in any case; "Effidit" does not, so the search has
            // one hit.
            Assert.Single(loaded.Search("EDIT"));
            // The lookup ignores case and returns the spelling that was added first.
            Assert.Equal("Effidit", loaded.Find("effidit").str);
        }
    }
}
