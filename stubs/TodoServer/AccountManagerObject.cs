// Stand-in for the Todo server, which cannot be had here.
using System;
using US.OpenServer;

namespace US.Todo.TodoServer
{
    /// <summary>
    /// The remote object anyone may use, signed in as Anonymous: new accounts, their mails and pictures.
    /// </summary>
    public class AccountManagerObject
    {
        Store store;

        public AccountManagerObject(Store store)
        {
            this.store = store;
        }

        public void AddAccount(TodoAccount account, byte[] image)
        {
            lock (store)
            {
                store.CheckUserName(account.UserName, 0);
                DateTime now = DateTime.Now;
                Account a = new Account(store.NextId(), account.UserName, account.Password, account.BaseUtcOffset, account.ImageFileName,
                                        account.Email, null, false, false, now, now, true, true);
                TodoAccount added = new TodoAccount(a, "Default");
                added.DateImageFileCreated = now;
                added.SoundDetails.Add(SoundTypes.ItemComplete, new SoundDetail(0, a.Id, SoundTypes.ItemComplete));
                store.Accounts.Add(a.Id, added);
                if (image?.Length > 0)
                {
                    store.Images[a.Id] = image;
                }
                store.AddGroup(a.Id, TaskGroup.CALENDAR);
                store.SendVerificationCode(added);
            }
        }

        public void SendVerificationEmail(string userName)
        {
            lock (store)
            {
                TodoAccount account = store.Get(userName);
                if (account.IsVerified)
                {
                    throw new Exception("This account is already verified.");
                }
                store.SendVerificationCode(account);
            }
        }

        public void SendLoginInfo(string userName)
        {
            lock (store)
            {
                TodoAccount account = store.Get(userName);
                store.Mail(account, String.Format("Your user name: {0}  Your password: {1}", account.UserName, account.Password));
            }
        }

        public FileContents GetUserImage(int accountId)
        {
            lock (store)
            {
                TodoAccount account;
                byte[] image;
                if (!store.Images.TryGetValue(accountId, out image))
                {
                    image = Media.Identicon(new Random(accountId));
                }
                string fileName = store.Accounts.TryGetValue(accountId, out account) ? account.ImageFileName : null;
                return new FileContents { FileName = String.IsNullOrEmpty(fileName) ? "profile.png" : fileName, Bytes = image };
            }
        }

        public byte[] GenerateIdenticon(Session session)
        {
            return Media.Identicon(Random.Shared);
        }
    }
}
