/*
 * Supplies the ordered, user-facing step titles for the app's multi-step flows, such as
 * registration, password reset, document submission, payment, feedback, claims, rebate declaration
 * and dependant cover transfer. Each list is built from resource strings, and a new array is built
 * on every access, so a caller can change its copy without affecting others. Claim and
 * RebateDeclaration build their lists from flags. GetCurrentStep turns a title into a 1-based
 * position within such a list.
 */
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Helpers
{
    public static class StepsHelper
    {
        public static string[] Register
        {
            get
            {
                return new string[]
                {
                    Resources.MembershipDetails,
                    Resources.SendCode,
                    Resources.SecurityCode,
                    Resources.CreatePassword
                };
            }
        }

        public static string[] ResetPassword
        {
            get
            {
                return new string[]
                {
                    Resources.MembershipDetails,
                    Resources.SendCode,
                    Resources.SecurityCode,
                    Resources.CreatePassword
                };
            }
        }

        /// <summary>
        /// The MFA variants replace the separate SendCode and SecurityCode steps with a single
        /// VerifySecurityCode step, so they have three steps instead of four.
        /// </summary>
        public static string[] RegisterWithMFAFlow
        {
            get
            {
                return new string[]
                {
                    Resources.MembershipDetails,
                    Resources.VerifySecurityCode,
                    Resources.CreatePassword
                };
            }
        }

        public static string[] ResetPasswordWithMFAFlow
        {
            get
            {
                return new string[]
                {
                    Resources.MembershipDetails,
                    Resources.VerifySecurityCode,
                    Resources.CreatePassword
                };
            }
        }

        public static string[] DocumentSubmissionWithOutDocumentSelection
        {
            get
            {
                return new string[]
                {
                    Resources.HowToSubmit,
                    Resources.Attachments,
                    Resources.Reference,
                    Resources.ReviewDocument
                };
            }
        }

        /// <summary>
        /// This is the same as the flow without document selection, with a DocumentType step added
        /// in front, giving five steps instead of four.
        /// </summary>
        public static string[] DocumentSubmissionWithDocumentSelection
        {
            get
            {
                return new string[]
                {
                    Resources.DocumentType,
                    Resources.HowToSubmit,
                    Resources.Attachments,
                    Resources.Reference,
                    Resources.ReviewDocument
                };
            }
        }

        public static string[] Payment
        {
            get
            {
                return new string[]
                {
                    Resources.SelectOption,
                    Resources.EnterDetails,
                    Resources.CardDetails,
                    Resources.ReviewDetails
                };
            }
        }

        public static string[] FeedBack
        {
            get
            {
                return new string[]
                {
                    Resources.SelectOption,
                    Resources.WriteFeedback,
                    Resources.ReviewFeedback
                };
            }
        }

        /// <summary>
        /// The benefit account step, when required, goes just before the review step. With true,
        /// the steps are HowToClaim, Receipts, Reference, BenefitAccount and ReviewClaim; with the
        /// default false, there are four steps.
        /// </summary>
        public static string[] Claim(bool benefitAccountRequired = false)
        {
            var steps = new List<string>
            {
                Resources.HowToClaim,
                Resources.Receipts,
                Resources.Reference
            };
            
            if(benefitAccountRequired)
            {
                steps.Add(Resources.BenefitAccount);
            }
            
            steps.Add(Resources.ReviewClaim);

            return steps.ToArray();
        }

        /// <summary>
        /// Returns the 1-based position of resourceId within steps, or -1 when steps is null, the
        /// id is blank or the id is absent, so 0 is never returned. The arrays from this class must
        /// be converted to a List first. For example, with Claim() converted via ToList(),
        /// Reference is at index 2, so this returns 3.
        /// </summary>
        public static int GetCurrentStep(List<string> steps, string resourceId)
        {
            if (steps == null || string.IsNullOrWhiteSpace(resourceId))
            {
                return -1;
            }

            var index = steps.IndexOf(resourceId);
            if(index < 0)
            {
                return index;
            }

            // The step index is shifted by one for display, so the first step reads as step 1.
            return index + 1;            
        }

        /// <summary>
        /// The list always starts with GettingStarted and ends with YourDetails, an optional
        /// OtherPeople, then Review, giving five to seven steps. For example, with isSingle false,
        /// showPolicyDetailsStep true and showMedicareDetailsBeforeIncomeTier false, the steps are
        /// GettingStarted, PolicyDetails, Income, Medicare, YourDetails, OtherPeople and Review.
        /// </summary>
        public static string[] RebateDeclaration(bool isSingle, bool showPolicyDetailsStep, bool showMedicareDetailsBeforeIncomeTier)
        {
            var steps = new List<string>
            {
                Resources.GettingStarted
            };

            if (showPolicyDetailsStep)
            {
                steps.Add(Resources.PolicyDetails);
            }

            // Only the relative order of the Medicare and Income steps changes here; both are
            // always included.
            if (showMedicareDetailsBeforeIncomeTier)
            {
                steps.Add(Resources.Medicare);
                steps.Add(Resources.Income);
            }
            else
            {
                steps.Add(Resources.Income);
                steps.Add(Resources.Medicare);
            }

            steps.Add(Resources.YourDetails);
            
            // The OtherPeople step is added only when the declaration is not for a single person.
            if (!isSingle)
            {
                steps.Add(Resources.OtherPeople);
            }

            steps.Add(Resources.Review);

            return steps.ToArray();
        }

        /// <summary>
        /// This flow has four fixed steps and reuses the same Review title as the rebate
        /// declaration.
        /// </summary>
        public static string[] DependantTransferCover
        {
            get
            {
                return new string[]
                {
                    Resources.PolicyHolderDetails,
                    Resources.AddressDetails,
                    Resources.CoverType,
                    Resources.Review
                };
            }
        }
    }
}
