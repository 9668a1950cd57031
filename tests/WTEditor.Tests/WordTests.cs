/*
 * Covers word list files. Save writes, through the V2 writer, a two-part list with a two-line memo
 * and a word holding a tab and a backslash. The tests read it back with WordSourceFactory, find it
 * through Init and check damaged copies, each deleting the files it wrote.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using com.garvilin.Common.IO;
using com.garvilin.Common.Resource;
using com.garvilin.Common.Security;
using com.garvilin.Common.UI;
using com.garvilin.WeatherTyping.model.word;
using com.garvilin.WeatherTyping.model.word.Words;
using Xunit;

namespace com.garvilin.WeatherTyping.WTEditor.Tests
{
    public class WordTests
    {
        private static string WordPath(string name)
        {
            // This is the same word folder under the write path that Init scans.
            string folder = Path.Combine(PathManager.GetWritePath(), ResourceManager.Instance.GetString("FolderWord"));
            return Path.Combine(folder, name + "." + ResourceManager.Instance.GetString("WordExt"));
        }

        private static void Save(string path)
        {
            var source = new WordSourceLocal() { Name = "Fruit", Author = "me", Language = "ja", Memo = "line one\nline two" };
            source.Words.Add(new ObservableCollection<ISmartListItem>() { new Word() { Kanji = "林檎", Hira = "りんご" }, new Word() { Kanji = "a\tb", Hira = "c\\d" } });
            source.Words.Add(new ObservableCollection<ISmartListItem>() { new Word() { Kanji = "梨", Hira = "なし" } });
            // The signer's name is set to the author before writing, so the read-back signature
            // must carry "me".
            KeyManager.Instance.Name = source.Author;
            new WordSourceLocalWriterV2File(com.garvilin.Common.IO.File.Create(path)).Write(source, KeyManager.Instance.SignatureInfo);
        }

        [Fact]
        public void AWrittenListReadsBackIntoTheSameCollection()
        {
            TestResources.Use();
            string path = WordPath("roundtrip");
            try
            {
                Save(path);
                var target = new WordSourceLocal();
                // This is kept to show that reading fills the existing Words collection instead of
                // replacing it.
                var parts = target.Words;
                new WordSourceFactory().CreateWordSource(path, false, target);

                Assert.Same(parts, target.Words);
                // Reading also records the file's path.
                Assert.Equal(new[] { "Fruit", "me", "ja", "line one\nline two", path }, new[] { target.Name, target.Author, target.Language, target.Memo, target.Path });
                // Each part is joined as kanji/hira pairs, and the tab and the backslash come back
                // unchanged.
                Assert.Equal(new[] { "林檎/りんご a\tb/c\\d", "梨/なし" }, parts.Select(p => string.Join(" ", p.Cast<Word>().Select(w => w.Kanji + "/" + w.Hira))));
                // The signature read from the file holds the same public key the writer signed
                // with.
                Assert.Equal(KeyManager.Instance.SignatureInfo.ExtractPublicKey(), target.Signature.ExtractPublicKey());
                Assert.Equal("me", target.Signature.Name);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void InitListsTheSavedFile()
        {
            TestResources.Use();
            string path = WordPath("x");
            try
            {
                Save(path);
                WordSourceFactory.Init();
                WordSource listed = WordSourceFactory.Words.Single(w => w.Path == path);
                Assert.Equal("Fruit", listed.Name);
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void ADamagedFileIsCorruptAndAWrongFirstLineIsLeftOutOfTheList()
        {
            TestResources.Use();
            string corrupt = ResourceManager.Instance.GetString("ErrorWordCorrupt");
            string wrongMagic = WordPath("magic");
            string badWord = WordPath("word");
            try
            {
                Save(wrongMagic);
                Save(badWord);
                // Keeps every line but the first, which gets a different magic.
                System.IO.File.WriteAllText(wrongMagic, "WTWordList\t1\n" + string.Join("\n", System.IO.File.ReadAllLines(wrongMagic).Skip(1)));
                // Drops the tab and the reading of one word, leaving a line with a single field.
                System.IO.File.WriteAllText(badWord, System.IO.File.ReadAllText(badWord).Replace("梨\tなし", "梨"));

                foreach (string path in new[] { wrongMagic, badWord })
                {
                    // Both damaged files fail the same way: a plain Exception with the
                    // corrupt-word-list text.
                    var e = Assert.Throws<Exception>(() => new WordSourceFactory().CreateWordSource(path, false, new WordSourceLocal()));
                    Assert.Equal(corrupt, e.Message);
                }
                WordSourceFactory.Init();
                // Only the wrong-magic file is checked to be left out of the list.
                Assert.DoesNotContain(WordSourceFactory.Words, w => w.Path == wrongMagic);
            }
            finally
            {
                System.IO.File.Delete(wrongMagic);
                System.IO.File.Delete(badWord);
            }
        }
    }
}
