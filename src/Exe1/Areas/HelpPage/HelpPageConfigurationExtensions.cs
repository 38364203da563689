using System.Net.Http.Headers;
using System.Web.Http;

namespace Exe1.Areas.HelpPage
{
    public static class HelpPageConfigurationExtensions
    {
        private const string SampleKey = "HelpPage.Sample.";

        /// <summary>
        /// Keeps the sample shown for every action that the media type serves.
        /// </summary>
        public static void SetSampleForMediaType(this HttpConfiguration config, TextSample sample, MediaTypeHeaderValue mediaType)
        {
            config.Properties[SampleKey + mediaType.MediaType] = sample;
        }

        /// <summary>
        /// The sample set for the media type, or null.
        /// </summary>
        public static TextSample GetSampleForMediaType(this HttpConfiguration config, MediaTypeHeaderValue mediaType)
        {
            object sample;
            config.Properties.TryGetValue(SampleKey + mediaType.MediaType, out sample);
            return sample as TextSample;
        }
    }
}
