using System.Collections.Generic;

namespace Welvera.View.Custom
{
    /// <summary>
    /// Carries a row action of CListView to the callbacks registered through its add…Calback
    /// methods. Every action hands on the attachments of the rows it acts on (ClickArgs.Path, a
    /// List&lt;object&gt;). Setting Copy, EmailContent, FileVersion, Reply or Forward raises the
    /// matching event; SetFavorite and Delete raise theirs and give back what the callback answered,
    /// false when no callback is registered.
    /// </summary>
    public class CRowObject
    {
        public delegate bool AddToFavoriteHandler(object sender, ClickArgs e);
        public delegate bool CopyHandler(object sender, ClickArgs e);
        public delegate bool DeleteHandler(object sender, ClickArgs e);
        public delegate bool EmailContentHandler(object sender, ClickArgs e);
        public delegate bool VersionsHandler(object sender, ClickArgs e);
        public delegate bool ReplyHandler(object sender, ClickArgs e);
        public delegate bool ForwardHandler(object sender, ClickArgs e);

        public event AddToFavoriteHandler AddFavoriteClick;
        public event CopyHandler CopyClick;
        public event DeleteHandler DeleteClick;
        public event EmailContentHandler EmailContentClick;
        public event VersionsHandler VersionsClick;
        public event ReplyHandler ReplyClick;
        public event ForwardHandler ForwardClick;

        /// <summary>
        /// The attachments to mark and the favourite state they get.
        /// </summary>
        public class Favorite
        {
            public List<object> paths;
            public bool state;
        }

        /// <summary>
        /// True when the callback took the new state, so the rows may show it.
        /// </summary>
        public bool SetFavorite(Favorite f)
        {
            AddToFavoriteHandler handler = AddFavoriteClick;
            return handler != null && handler(this, new ClickArgs(f.paths, f.state));
        }

        /// <summary>
        /// True when the callback deleted the files, so their rows may go.
        /// </summary>
        public bool Delete(List<object> paths)
        {
            DeleteHandler handler = DeleteClick;
            return handler != null && handler(this, new ClickArgs(paths));
        }

        public List<object> Copy
        {
            set
            {
                CopyHandler handler = CopyClick;
                if (handler != null)
                    handler(this, new ClickArgs(value));
            }
        }

        public List<object> EmailContent
        {
            set
            {
                EmailContentHandler handler = EmailContentClick;
                if (handler != null)
                    handler(this, new ClickArgs(value));
            }
        }

        public List<object> FileVersion
        {
            set
            {
                VersionsHandler handler = VersionsClick;
                if (handler != null)
                    handler(this, new ClickArgs(value));
            }
        }

        public List<object> Reply
        {
            set
            {
                ReplyHandler handler = ReplyClick;
                if (handler != null)
                    handler(this, new ClickArgs(value));
            }
        }

        public List<object> Forward
        {
            set
            {
                ForwardHandler handler = ForwardClick;
                if (handler != null)
                    handler(this, new ClickArgs(value));
            }
        }
    }
}
