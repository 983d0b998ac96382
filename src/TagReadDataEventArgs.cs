using System;

namespace BraneRio
{
    public class TagReadDataEventArgs : EventArgs
    {
        /// <summary>
        /// The tag that was read
        /// </summary>
        public TagData TagData
        {
            get { return tagData; }
        }
        private TagData tagData = null;

        /// <param name="tagData"></param>
        public TagReadDataEventArgs(TagData tagData)
        {
            // Handlers share this same TagData instance, and its setters are public.
            this.tagData = tagData;
        }
    }
}
