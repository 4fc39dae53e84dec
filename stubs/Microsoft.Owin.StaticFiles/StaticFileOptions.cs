// Stand-in for Microsoft.Owin.StaticFiles (package not served): how the static file middleware
// serves files.
using System;
using Microsoft.Owin.StaticFiles.ContentTypes;

namespace Microsoft.Owin.StaticFiles
{
    public class StaticFileOptions : SharedOptionsBase
    {
        public StaticFileOptions()
            : this(new SharedOptions())
        {
        }

        public StaticFileOptions(SharedOptions sharedOptions)
            : base(sharedOptions)
        {
            ContentTypeProvider = new FileExtensionContentTypeProvider();
            OnPrepareResponse = _ => { };
        }

        public IContentTypeProvider ContentTypeProvider { get; set; }

        /// <summary>Called after the status and headers are set and before the body is sent.</summary>
        public Action<StaticFileResponseContext> OnPrepareResponse { get; set; }
    }
}
