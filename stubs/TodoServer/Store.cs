// Stand-in for the Todo server, which cannot be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using US.OpenServer.Protocols.DatabaseAuth;

namespace US.Todo.TodoServer
{
    /// <summary>
    /// The server's data, in memory. Lock the store while using it.
    /// </summary>
    public class Store : IDatabaseAuthProvider
    {
        public Dictionary<int, TodoAccount> Accounts = new Dictionary<int, TodoAccount>();
        public Dictionary<int, byte[]> Images = new Dictionary<int, byte[]>();
        public Dictionary<int, TaskGroup> Groups = new Dictionary<int, TaskGroup>();
        public Dictionary<int, Dictionary<int, TaskGroupMember>> Members = new Dictionary<int, Dictionary<int, TaskGroupMember>>();
        public Dictionary<(int GroupId, int AccountId), TaskGroupInvitation> Invitations = new Dictionary<(int GroupId, int AccountId), TaskGroupInvitation>();
        public Dictionary<int, Task> Tasks = new Dictionary<int, Task>();
        public Dictionary<int, ReaccuringTaskState> States = new Dictionary<int, ReaccuringTaskState>();
        public Dictionary<int, AccountMessage> Messages = new Dictionary<int, AccountMessage>();
        int lastId;

        public int NextId()
        {
            return ++lastId;
        }

        public TodoAccount Find(string userName)
        {
            return Accounts.Values.FirstOrDefault(a => String.Equals(a.UserName, userName, StringComparison.OrdinalIgnoreCase));
        }

        public TodoAccount Get(string userName)
        {
            return Find(userName) ?? throw new Exception(String.Format("There is no user named '{0}'.", userName));
        }

        public void CheckUserName(string userName, int accountId)
        {
            TodoAccount account = Find(userName);
            if (account != null && account.Id != accountId)
            {
                throw new Exception(String.Format("The user name '{0}' is taken.", userName));
            }
        }

        /// <summary>
        /// A copy to send to the viewer: no password, verification code or e-mail, but the viewer's own e-mail.
        /// </summary>
        public TodoAccount Public(TodoAccount account, int viewerId)
        {
            TodoAccount copy = new TodoAccount(account);
            copy.ClearPrivateInformation();
            if (account.Id == viewerId)
            {
                copy.Email = account.Email;
            }
            return copy;
        }

        public TaskGroup AddGroup(int accountId, string name)
        {
            DateTime now = DateTime.Now;
            TaskGroup group = new TaskGroup(NextId(), accountId, name, now, now);
            Groups.Add(group.Id, group);
            Members.Add(group.Id, new Dictionary<int, TaskGroupMember> { { accountId, new TaskGroupMember(accountId, now) } });
            return group;
        }

        public void Mail(TodoAccount account, string text)
        {
            Console.WriteLine("[mail to {0}] {1}", account.Email, text);
        }

        public void SendVerificationCode(TodoAccount account)
        {
            account.VerificationCode = Random.Shared.Next(100000, 1000000).ToString();
            Mail(account, String.Format("Verification code for {0}: {1}", account.UserName, account.VerificationCode));
        }

        public TodoAccount Verify(string code)
        {
            lock (this)
            {
                TodoAccount account = Accounts.Values.FirstOrDefault(a => !a.IsVerified && a.VerificationCode == code);
                if (account != null)
                {
                    account.IsVerified = true;
                    account.VerificationCode = null;
                }
                return account;
            }
        }

        public DatabaseAuthProtocolCommands Authenticate(string userName, string password, out int userId)
        {
            lock (this)
            {
                userId = 0;
                if (userName == "Anonymous" && password == "Anonymous")
                {
                    return DatabaseAuthProtocolCommands.Success;
                }
                TodoAccount account = Find(userName);
                if (account == null || account.Password != password)
                {
                    return DatabaseAuthProtocolCommands.AccessDenied;
                }
                if (!account.IsVerified)
                {
                    return DatabaseAuthProtocolCommands.ResponseEmailUnverified;
                }
                userId = account.Id;
                return DatabaseAuthProtocolCommands.Success;
            }
        }
    }
}
