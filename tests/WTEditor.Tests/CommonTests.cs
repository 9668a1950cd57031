/*
 * Checks three shared services: the undo/redo history, the resource lookup's switch between
 * cultures, and which author has a known public key.
 */
using System.Globalization;
using com.garvilin.Common.Resource;
using com.garvilin.Common.Security;
using com.garvilin.Common.Util;
using Xunit;

namespace com.garvilin.WeatherTyping.WTEditor.Tests
{
    public class CommonTests
    {
        [Fact]
        public void HistoryStackUndoRedoReturnsTheSameEntriesAndPushDropsRedo()
        {
            var history = new HistoryStack<int>();
            history.Push(1);
            history.Push(2);
            Assert.Equal(2, history.Top());
            // Pop keeps the popped 2, so Repush can bring it back.
            history.Pop();
            Assert.Equal(1, history.Top());
            Assert.True(history.CanRepush());
            history.Repush();
            Assert.Equal(2, history.Top());

            history.Pop();
            // Pushing 3 after a pop drops the kept 2, so there is nothing left to Repush.
            history.Push(3);
            Assert.False(history.CanRepush());
            Assert.Equal(3, history.Top());
            history.Pop();
            history.Pop();
            Assert.False(history.CanPop());
        }

        [Fact]
        public void ResourceManagerFollowsTheCulture()
        {
            var resources = TestResources.Use();
            ResourceManager.Instance.Culture = new CultureInfo("en");
            string english = ResourceManager.Instance.GetString("Save");
            ResourceManager.Instance.Culture = new CultureInfo("ja");
            string japanese = ResourceManager.Instance.GetString("Save");
            Assert.False(string.IsNullOrEmpty(english));
            Assert.NotEqual(english, japanese);
            // The Japanese string must equal the one read straight from the same resources, so the
            // culture set on the manager chose it.
            Assert.Equal(resources.GetString("Save", new CultureInfo("ja")), japanese);
        }

        [Fact]
        public void OnlyTheSystemAuthorHasAKeyAndItIsNotTheUsersOwn()
        {
            string own = KeyManager.Instance.SignatureInfo.ExtractPublicKey();
            Signature system = KnownSignature.GetPublicKey(KnownSignature.GarvilinSystem);
            Assert.NotNull(system);
            Assert.NotEqual(system.ExtractPublicKey(), own);
            // An author with no known key gives null.
            Assert.Null(KnownSignature.GetPublicKey("someone"));
            // The user's key is read before and after, to show that looking up the system key does
            // not change it.
            Assert.Equal(own, KeyManager.Instance.SignatureInfo.ExtractPublicKey());
        }
    }
}
