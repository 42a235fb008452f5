/*
 * Extends Account with a sound theme name and at most one SoundDetail per SoundTypes value.
 * Serialization writes the base Account fields first, then the theme, a one-byte count and each
 * sound detail; reading follows the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using US.OpenServer;

namespace US.Todo
{
    public class TodoAccount : Account
    {
        string soundTheme;
        public Dictionary<SoundTypes, SoundDetail> SoundDetails { get; private set; }

        public TodoAccount()
        {
            // Every constructor creates SoundDetails, so SerializeIn can add to it without a null
            // check.
            SoundDetails = new Dictionary<SoundTypes, SoundDetail>(); 
        }
       
        public TodoAccount(Account account, string soundTheme)
            : base(account)
        {
            SoundDetails = new Dictionary<SoundTypes, SoundDetail>();
            this.soundTheme = soundTheme;
        }

        public TodoAccount(TodoAccount account)
            : base(account)
        {
            // The copy gets its own dictionary, but the SoundDetail objects inside are shared with
            // the source.
            SoundDetails = new Dictionary<SoundTypes, SoundDetail>(account.SoundDetails);
            // Reads the property, so a source with no theme gives the copy a stored theme of
            // "Default".
            soundTheme = account.SoundTheme;
        }

        ///<summary>
        /// Sound theme name
        ///</summary>
        public String SoundTheme
        {
            get
            {
                if (String.IsNullOrEmpty(soundTheme))
                {
                    // An unset or empty theme reads as "Default".
                    return "Default";
                }
                else
                {
                    return soundTheme;
                }
            }
            set
            {
                if (soundTheme != value)
                {
                    soundTheme = value;
                    isDirty = true;
                    OnPropertyChanged("SoundTheme");

                }
            }
        }

        public void CopyFrom(TodoAccount account)
        {
            base.CopyFrom(account);
            this.SoundTheme = account.soundTheme;
            // Unlike the copy constructor, this assigns the source's dictionary instance, so both
            // accounts share one dictionary afterwards.
            this.SoundDetails = account.SoundDetails;
        }

        public override void SerializeIn(BinaryReader br)
        {
            base.SerializeIn(br);
            this.soundTheme = br.ReadString();
            // The count is a single byte, matching the byte cast in SerializeOut.
            byte soundCount =br.ReadByte();
            for (byte i = 0; i < soundCount; i++)
            {
                SoundDetail soundDetail = new SoundDetail();
                soundDetail.SerializeIn(br);
                // A repeated type is skipped, so the first detail read wins; entries already in
                // the dictionary before the read are kept as well.
                if (!this.SoundDetails.ContainsKey(soundDetail.Type))
                {
                    this.SoundDetails.Add(soundDetail.Type, soundDetail);
                }
            }
        }

        public override void SerializeOut(BinaryWriter bw)
        {
            base.SerializeOut(bw);
            // The raw field is written rather than SoundTheme, so the "Default" fallback is never
            // stored in the stream.
            bw.WriteString(soundTheme);
            bw.Write((byte)SoundDetails.Count);
            foreach (var sound in SoundDetails.Values)
            {
                sound.SerializeOut(bw);
            }
            isDirty = false;
        }

        public override string ToString()
        {
            return base.ToString();
        }

    }
}
