/*
 * Wraps a PageContent in a tab: it links the content to its parent page and tab through SetParent,
 * then adds it as the tab's child.
 */
using System.Windows.Controls;
using com.garvilin.Common.UI;

namespace com.garvilin.WeatherTyping.WTEditor.view
{
    public class PageTab : ClosableTabItem
    {
        public PageContent PageContent
        {
            get;
            set;
        }

        public PageTab(PageMain parent, PageContent content)
        {
            DataContext = this;
            this.PageContent = content;

            content.SetParent(parent, this);
            this.AddChild(content);
        }
    }
}
