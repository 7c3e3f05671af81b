/*
 * Keeps the delivery SMS templates compiled and renders messages from a Delivery model through one
 * shared SmsRazorService. UpdateCachedTemplates compiles the current settings' templates;
 * rendering a template that was never compiled fails, and GenerateSmsMessageSafe then logs and
 * yields null.
 */
using System;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.DeliverySms.TemplateModel;

namespace Brarovo.Front.Api.DeliverySms
{
    internal static class SmsTemplatesRunner
    {
        private static readonly SmsRazorService razorService = new SmsRazorService();

        public static void UpdateCachedTemplates(IDeliverySettings deliverySettings)
        {
            var templates = deliverySettings.SmsNotificationTemplates;
            CompileTemplateIfNeeded(templates.SumChange);
            CompileTemplateIfNeeded(templates.ChangeToUnconfirmedStatus);
            CompileTemplateIfNeeded(templates.ChangeToNewStatus);
            CompileTemplateIfNeeded(templates.ChangeToCookingStartedStatus);
            CompileTemplateIfNeeded(templates.ChangeToCookingCompletedStatus);
            CompileTemplateIfNeeded(templates.ChangeToWaitingStatus);
            CompileTemplateIfNeeded(templates.ChangeToOnWayStatus);
            CompileTemplateIfNeeded(templates.ChangeToDeliveredStatus);
            CompileTemplateIfNeeded(templates.ChangeToClosedStatus);
            CompileTemplateIfNeeded(templates.ChangeToCancelledStatus);
        }

        /// <summary>
        /// Null or empty templates are skipped, and each compile failure is logged and swallowed,
        /// so one broken template does not stop the rest from compiling.
        /// </summary>
        private static void CompileTemplateIfNeeded(string template)
        {
            try
            {
                if (!String.IsNullOrEmpty(template))
                    razorService.Compile<Delivery>(template);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the rendered text with newlines and spaces trimmed from both ends, or null after
        /// logging when rendering fails. A null model still throws to the caller because that check
        /// sits outside the try.
        /// </summary>
        public static string GenerateSmsMessageSafe(Delivery model, string template)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            try
            {
                return GenerateSmsMessageInternal(model, template).Trim(new[] {'\n', ' '});
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Can't generate message by model", ex);
                return null;
            }
        }

        private static string GenerateSmsMessageInternal(Delivery model, string template)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));
            
            return razorService.Run<Delivery>(template, model);
        }
    }
}
