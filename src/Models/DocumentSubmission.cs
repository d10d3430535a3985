/*
 * Bindable form for submitting documents for a member: membership ID, reference, names, email,
 * document type, attached files and a flag to skip the reference. The membership ID is held both
 * as a number and as text. The text setter parses into the number, and the number setter announces
 * both, so an edit box bound to the text and code that reads the number stay in step. Every other
 * setter skips an unchanged value, then announces only its own property.
 */
using System;
using System.Collections.Generic;

namespace Fusion.MobileHealthFund.Core.Models
{
    public class DocumentSubmission : BaseModel
    {
        /// <summary>
        /// Membership ID.
        /// </summary>
        private int _membershipId;
        public int MembershipId
        {
            get => _membershipId;
            set
            {
                if (_membershipId == value)
                    return;

                _membershipId = value;
                // MembershipIdString is announced as well, because its getter rebuilds the text
                // from this number.
                RaisePropertyChanged(() => MembershipIdString);
                RaisePropertyChanged(() => MembershipId);
            }
        }

        private string _membershipIdString;
        public string MembershipIdString
        {
            get
            {
                // Each read overwrites the stored text with the number. Setting "007" parses to 7,
                // and the change from 0 to 7 announces both properties, but the text then reads
                // back as "7".
                _membershipIdString = MembershipId.ToString();
                return _membershipIdString;
            }
            set
            {
                if (string.Equals(_membershipIdString, value, StringComparison.Ordinal))
                    return;

                _membershipIdString = value;
                // Announced before parsing, so a text change that keeps the same number, such as
                // "5" to "05", is still announced, even though MembershipId stays 5 and raises
                // nothing.
                RaisePropertyChanged(() => MembershipIdString);
                // Blank or non-numeric text, as while the field is edited, gives no number (0).
                MembershipId = int.TryParse(_membershipIdString, out var membershipId) ? membershipId : 0;
            }
        }


        /// <summary>
        /// Member's reference number.
        /// </summary>
        private string _reference;
        public string Reference
        {
            get => _reference;
            set
            {
                if (string.Equals(_reference, value, StringComparison.Ordinal))
                    return;

                _reference = value;
                RaisePropertyChanged(() => Reference);
            }
        }

        /// <summary>
        /// Given name.
        /// </summary>
        private string _givenName;
        public string GivenName
        {
            get => _givenName;
            set
            {
                if (string.Equals(_givenName, value, StringComparison.Ordinal))
                    return;

                _givenName = value;
                RaisePropertyChanged(() => GivenName);
            }
        }

        /// <summary>
        /// Surname.
        /// </summary>
        private string _surname;
        public string Surname
        {
            get => _surname;
            set
            {
                if (string.Equals(_surname, value, StringComparison.Ordinal))
                    return;

                _surname = value;
                RaisePropertyChanged(() => Surname);
            }
        }

        /// <summary>
        /// Email address.
        /// </summary>
        private string _emailAddress;
        public string EmailAddress
        {
            get => _emailAddress;
            set
            {
                if (string.Equals(_emailAddress, value, StringComparison.Ordinal))
                    return;

                _emailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
            }
        }

        /// <summary>
        /// Document type.
        /// </summary>
        private DocumentType _documentType;
        public DocumentType DocumentType
        {
            get => _documentType;
            set
            {
                // DocumentType does not override Equals, so only the same instance counts as
                // unchanged; a copy with the same name and link still raises a change.
                if (Equals(_documentType, value))
                    return;

                _documentType = value;
                RaisePropertyChanged(() => DocumentType);
            }
        }

        /// <summary>
        /// Photos of claim documents.
        /// </summary>
        private IList<FileModel> _files;
        public IList<FileModel> Files
        {
            get => _files;
            set
            {
                // Compares list references: a new list holding the same files still raises a
                // change, while adding to the current list raises nothing.
                if (Equals(_files, value))
                    return;

                _files = value;
                RaisePropertyChanged(() => Files);
            }
        }

        private bool _skipReference;
        /// <summary>
        /// Only a flag; nothing in this class clears or ignores Reference when it is true.
        /// </summary>
        public bool SkipReference
        {
            get => _skipReference;
            set
            {
                if (_skipReference == value)
                    return;

                _skipReference = value;
                RaisePropertyChanged(() => SkipReference);
            }
        }
    }
}
