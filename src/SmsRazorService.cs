/*
 * Compiles and runs Razor templates against a typed model, caching each compiled template under
 * the MD5 hash of its text, so identical text is compiled once per model type and found again by
 * Run.
 */
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Templating;
using Brarovo.Front.Api.DeliverySms.Extensions;


namespace Brarovo.Front.Api.DeliverySms
{
    public sealed class SmsRazorService
    {
        /// <summary>
        /// Replaces the process-wide Engine.Razor on first use of this class.
        /// </summary>
        static SmsRazorService()
        {
            Engine.Razor = RazorEngineService.Create(GetRazorConfig());
        }
        
        private static TemplateServiceConfiguration GetRazorConfig()
        {
            return new TemplateServiceConfiguration
            {
                Namespaces =
                {
                    typeof(SmsTemplatesHelper).Namespace,
                }
            };
        }

        public void Compile<T>(string razorTemplate)
        {
            var key = CryptographyUtils.CalculateMd5Hash(razorTemplate);
            if (!Engine.Razor.IsTemplateCached(key, typeof (T)))
            {
                Engine.Razor.Compile(razorTemplate, key, typeof (T));
            }
        }

        public string Run<T>(string razorTemplate, T model)
        {
            var key = CryptographyUtils.CalculateMd5Hash(razorTemplate);
            // Run looks the template up only by key, so it relies on an earlier Compile of the
            // same text and model type.
            return Engine.Razor.Run(key, typeof(T), model);
        }
    }
}
