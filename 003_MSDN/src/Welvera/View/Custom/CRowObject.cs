using System;
using System.Collections.Generic;

namespace Welvera.View.Custom
{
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

        public class Favorite
        {
            public List<object> paths;
            public bool state;
        }

        public bool SetFavorite(Favorite f) { throw new NotImplementedException(); }
        public bool Delete(List<object> paths) { throw new NotImplementedException(); }
        public List<object> Copy { set { throw new NotImplementedException(); } }
        public List<object> EmailContent { set { throw new NotImplementedException(); } }
        public List<object> FileVersion { set { throw new NotImplementedException(); } }
        public List<object> Reply { set { throw new NotImplementedException(); } }
        public List<object> Forward { set { throw new NotImplementedException(); } }
    }
}
