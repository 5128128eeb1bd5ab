using System;

namespace Rss {
    /**
     * A media file attached to an RSS item (the item's enclosure element).
     */
    public class Enclosure {
        public string Url;
        public string Type;
        public int Length;

        /**
         * Text shown after "Media link" in the item's HTML body.
         */
        public override string ToString() {
            string type=(Type==null || Type=="") ? "unknown type" : Type;
            if (Length>0)
                return String.Format("({0}, {1} bytes)", type, Length);
            return "("+type+")";
        }
    }
}
