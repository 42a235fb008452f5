/*
 * Holds one user account's profile, password, verification state and timestamps, tracks unsaved
 * edits, and moves them to and from a binary stream. Public setters raise a change event and set
 * the inherited dirty flag only when a value actually changes. The constructors,
 * ClearPrivateInformation and SerializeIn write fields directly and do neither. The field-by-field
 * constructor can leave the email, verification code and password null, so a copy may be built
 * without them. SerializeOut and CopyFrom clear the dirty flag, marking the object as matching its
 * stored form.
 */
using System;
using System.IO;

namespace US.Todo
{
    public class Account : BaseObject
    {
        /// <summary>
        /// Settable only inside the class, by the constructors, CopyFrom and SerializeIn; it has no
        /// change event or dirty tracking.
        /// </summary>
        public int Id { get; private set; }
        private string userName;
        private string password;
        private short baseUtcOffset;
        private string imageFileName;
        private string email;
        private string verificationCode;
        private bool isVerified;
        private bool isUnsubscribed;
        private DateTime dateCreated;
        private DateTime dateUpdated;
        private DateTime dateImageFileCreated;
        
        public Account()
        {
            // Uses the local zone's standard offset in minutes, without daylight saving; for
            // example, a zone at UTC+05:30 gives 330 and one at UTC-08:00 gives -480.
            baseUtcOffset = (short)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes;
        }

        /// <summary>
        /// Copies every field straight across, so no change events fire, and the new object starts
        /// with its dirty flag false whatever the source's flag was.
        /// </summary>
        public Account(Account account)
        {
            Id = account.Id;
            userName = account.userName;
            password = account.password;
            baseUtcOffset = account.baseUtcOffset;
            imageFileName = account.imageFileName;
            email = account.email;
            verificationCode = account.verificationCode;
            isVerified = account.isVerified;
            isUnsubscribed = account.isUnsubscribed;
            dateCreated = account.dateCreated;
            dateUpdated = account.dateUpdated;
            dateImageFileCreated = account.dateImageFileCreated;
        }

        /// <summary>
        /// dateImageFileCreated is not a parameter and stays at DateTime's default value; isDirty
        /// also stays false.
        /// </summary>
        public Account(int id, string userName, string password, short baseUtcOffset, string imageFileName,
                       string email, string verificationCode, bool isVerified, bool isUnsubscribed,
                       DateTime dateCreated, DateTime dateUpdated, bool showPrivateInformation, bool showPassword)
		{
            this.Id = id;
            this.userName = userName;
            this.imageFileName = imageFileName;
			this.baseUtcOffset = baseUtcOffset;
            this.isVerified = isVerified;
            this.isUnsubscribed = isUnsubscribed;
            this.dateCreated = dateCreated;
            this.dateUpdated = dateUpdated;

            // Without this flag, email and verificationCode stay null instead of taking the passed
            // values.
            if (showPrivateInformation)
            {
                this.email = email;
                this.verificationCode = verificationCode;
            }

            // The password is gated separately, so private information can be present while the
            // password is still null.
            if (showPassword)
            {
                this.password = password;
            }
        }

        #region Properties
        public string UserName
        {
            get { return userName; }
            // Every setter below follows this pattern: assigning an equal value is ignored, so no
            // event fires and the dirty flag is left as it was. For strings the comparison is
            // ordinal equality.
            set
            {
                if (userName != value)
                {
                    userName = value;
                    isDirty = true;
                    this.OnPropertyChanged("UserName");
                }
            }
        }

        public string Password
        {
            get { return password; }
            set
            {
                if (password != value)
                {
                    password = value;
                    isDirty = true;
                    this.OnPropertyChanged("Password");
                }
            }
        }

        public short BaseUtcOffset
        {
            get { return baseUtcOffset; }
            set
            {
                if (baseUtcOffset != value)
                {
                    baseUtcOffset = value;
                    isDirty = true;
                    this.OnPropertyChanged("BaseUtcOffset");
                }
            }
        }

        public string ImageFileName
        {
            get { return imageFileName; }
            set
            {
                if (imageFileName != value)
                {
                    imageFileName = value;
                    isDirty = true;
                    this.OnPropertyChanged("ImageFileName");
                }
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                if (email != value)
                {
                    email = value;
                    isDirty = true;
                    this.OnPropertyChanged("Email");
                }
            }
        }

        public string VerificationCode
        {
            get { return verificationCode; }
            set
            {
                if (verificationCode != value)
                {
                    verificationCode = value;
                    isDirty = true;
                    this.OnPropertyChanged("VerificationCode");
                }
            }
        }

        public bool IsVerified
        {
            get { return isVerified; }
            set
            {
                if (isVerified != value)
                {
                    isVerified = value;
                    isDirty = true;
                    this.OnPropertyChanged("IsVerified");
                }
            }
        }

        public bool IsUnsubscribed
        {
            get { return isUnsubscribed; }
            set
            {
                if (isUnsubscribed != value)
                {
                    isUnsubscribed = value;
                    isDirty = true;
                    this.OnPropertyChanged("IsUnsubscribed");
                }
            }
        }

        public DateTime DateCreated
        {
            get { return dateCreated; }
            set
            {
                if (dateCreated != value)
                {
                    dateCreated = value;
                    isDirty = true;
                    this.OnPropertyChanged("DateCreated");
                }
            }
        }

        public DateTime DateUpdated
        {
            get { return dateUpdated; }
            set
            {
                if (dateUpdated != value)
                {
                    dateUpdated = value;
                    isDirty = true;
                    this.OnPropertyChanged("DateUpdated");
                }
            }
        }

        public DateTime DateImageFileCreated
        {
            get { return dateImageFileCreated; }
            set
            {
                if (dateImageFileCreated != value)
                {
                    dateImageFileCreated = value;
                    isDirty = true;
                    this.OnPropertyChanged("DateImageFileCreated");
                }
            }
        }
        #endregion

        /// <summary>
        /// Writes the fields directly, so no PropertyChanged events fire and IsDirty is not
        /// changed; the Id, user name, image name, flags and dates remain.
        /// </summary>
        public void ClearPrivateInformation()
        {
            this.email = null;
            this.verificationCode = null;
            this.password = null;
        }

        /// <summary>
        /// Goes through the public setters, so listeners get an event for each value that differs
        /// from the current one. The dirty flag is then cleared because the result matches the
        /// source. Id uses its private setter and raises no event.
        /// </summary>
        public void CopyFrom(Account account)
        {
            Id = account.Id;
            this.UserName = account.userName;
            this.Password = account.password;
            this.BaseUtcOffset = account.baseUtcOffset;
            this.ImageFileName = account.imageFileName;
            this.Email = account.email;
            this.VerificationCode = account.verificationCode;
            this.IsVerified = account.isVerified;
            this.IsUnsubscribed = account.isUnsubscribed;
            this.DateCreated = account.dateCreated;
            this.DateUpdated = account.dateUpdated;
            this.DateImageFileCreated = account.DateImageFileCreated;

            // Must come after the setters, because each of them sets isDirty whenever its value
            // changed.
            this.isDirty = false;
        }

        /// <summary>
        /// Reads the fields in exactly the order SerializeOut writes them, so any added field must
        /// go in the same position in both. Fields are assigned directly, so no events fire and
        /// IsDirty is left unchanged.
        /// </summary>
        public override void SerializeIn(BinaryReader br)
        {
            Id = br.ReadInt32();
            userName = br.ReadString();
            password = br.ReadString();
            baseUtcOffset = br.ReadInt16();
            imageFileName = br.ReadString();
            email = br.ReadString();
            verificationCode = br.ReadString();
            isVerified = br.ReadBoolean();
            isUnsubscribed = br.ReadBoolean();
            dateCreated = br.ReadDateTime();
            dateUpdated = br.ReadDateTime();
            dateImageFileCreated = br.ReadDateTime();
        }

        /// <summary>
        /// Clears the dirty flag after writing, so the written stream counts as the saved state.
        /// </summary>
        public override void SerializeOut(BinaryWriter bw)
        {
            bw.Write(Id);
            bw.WriteString(userName);
            bw.WriteString(password);
            bw.Write(baseUtcOffset);
            bw.WriteString(imageFileName);
            bw.WriteString(email);
            bw.WriteString(verificationCode);
            bw.Write(isVerified);
            bw.Write(isUnsubscribed);
            bw.Write(dateCreated);
            bw.Write(dateUpdated);
            bw.Write(DateImageFileCreated);
            isDirty = false;
        }

        /// <summary>
        /// Returns the user name, which is null if it was never set.
        /// </summary>
        public override string ToString()
        {
            return userName;
        }
    }
}
