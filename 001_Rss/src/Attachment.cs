namespace Rss {
    /**
     * An enclosure downloaded to a local file, to be attached to its item's post.
     */
    public class Attachment {
        private string _fileName;

        public Attachment(string fileName) {
            _fileName=fileName;
        }

        /**
         * Full path of the downloaded file.
         */
        public string FileName {
            get {
                return _fileName;
            }
        }
    }
}
