// Stand-in for the Todo server, which cannot be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using US.CloudServer.Protocols;
using US.OpenServer;

namespace US.Todo.TodoServer
{
    /// <summary>
    /// The remote object of signed-in accounts: the caller is the session's account, and each change goes
    /// as an event to the sessions of the accounts it concerns.
    /// </summary>
    public class TodoObject
    {
#pragma warning disable 67
        public event Action<TodoAccount> AccountUpdatedEvent;
        public event Action<AccountMessage> AccountMessageEvent;
        public event Action<GroupSchema> TaskGroupAddedEvent;
        public event Action<TaskGroup> TaskGroupUpdatedEvent;
        public event Action<int> TaskGroupDeletedEvent;
        public event Action<TaskGroupInvitation> TaskGroupInviteEvent;
        public event Action<int, TaskGroupMember> TaskGroupMemberAddedEvent;
        public event Action<int, int> TaskGroupMemberRemovedEvent;
        public event Action<Task, ReaccuringTaskState> TaskUpdatedEvent;
        public event Action<int, int> TaskDeletedEvent;
#pragma warning restore 67

        Store store;
        Dictionary<int, List<Session>> sessions = new Dictionary<int, List<Session>>();

        public TodoObject(Store store)
        {
            this.store = store;
        }

        public Schema GetSchema(Session session)
        {
            lock (store)
            {
                int caller = Caller(session);
                Schema schema = new Schema();
                HashSet<int> accountIds = new HashSet<int> { caller };
                foreach (int groupId in GroupsOf(caller))
                {
                    GroupSchema gs = GroupSchemaOf(groupId);
                    schema.Groups.Add(groupId, gs.Group);
                    schema.Members.Add(groupId, gs.Members);
                    accountIds.UnionWith(gs.Members.Keys);
                    foreach (Task task in gs.Tasks)
                    {
                        schema.Tasks.Add(task.Id, task);
                        accountIds.Add(task.OwnerId);
                        accountIds.Add(task.AssignedId);
                    }
                    foreach (ReaccuringTaskState rts in gs.ReaccuringTaskStates)
                    {
                        schema.ReaccuringTaskStates.Add(rts.Id, rts);
                        accountIds.Add(rts.AssignedId);
                    }
                }
                foreach (int id in accountIds.Where(store.Accounts.ContainsKey))
                {
                    schema.Accounts.Add(id, store.Public(store.Accounts[id], caller));
                }
                return schema;
            }
        }

        public TodoAccount GetAccount(Session session, int accountId)
        {
            lock (store)
            {
                return store.Public(store.Accounts[accountId], Caller(session));
            }
        }

        public void SetAccount(Session session, TodoAccount account, byte[] image)
        {
            lock (store)
            {
                int caller = Caller(session);
                store.CheckUserName(account.UserName, caller);
                TodoAccount stored = store.Accounts[caller];
                stored.UserName = account.UserName;
                stored.Email = account.Email;
                if (!String.IsNullOrEmpty(account.Password))
                {
                    stored.Password = account.Password;
                }
                stored.BaseUtcOffset = account.BaseUtcOffset;
                stored.ImageFileName = account.ImageFileName;
                stored.DateImageFileCreated = account.DateImageFileCreated;
                stored.SoundTheme = account.SoundTheme;
                stored.DateUpdated = DateTime.Now;
                if (image?.Length > 0)
                {
                    store.Images[caller] = image;
                }
                foreach (int id in store.Members.Values.Where(m => m.ContainsKey(caller)).SelectMany(m => m.Keys).Append(caller).Distinct())
                {
                    Send(id, "AccountUpdatedEvent", store.Public(stored, id));
                }
            }
        }

        public AccountMessage[] GetAccountMessages(Session session)
        {
            lock (store)
            {
                int caller = Caller(session);
                return store.Messages.Values.Where(m => m.ToAccountId == caller).ToArray();
            }
        }

        public void DeleteAccountMessage(Session session, int id)
        {
            lock (store)
            {
                AccountMessage message;
                if (store.Messages.TryGetValue(id, out message) && message.ToAccountId == Caller(session))
                {
                    store.Messages.Remove(id);
                }
            }
        }

        public void AddTaskGroup(Session session, TaskGroup group)
        {
            lock (store)
            {
                int caller = Caller(session);
                Send(caller, "TaskGroupAddedEvent", GroupSchemaOf(store.AddGroup(caller, group.Name).Id));
            }
        }

        public void SetTaskGroup(Session session, TaskGroup group)
        {
            lock (store)
            {
                TaskGroup stored = Group(Caller(session), group.Id);
                stored.Name = group.Name;
                stored.DateUpdated = DateTime.Now;
                ToMembers(stored.Id, "TaskGroupUpdatedEvent", new TaskGroup(stored));
            }
        }

        /// <summary>
        /// The owner deletes the list; a member leaves it.
        /// </summary>
        public void DeleteTaskGroup(Session session, int groupId)
        {
            lock (store)
            {
                int caller = Caller(session);
                if (Group(caller, groupId).AccountId != caller)
                {
                    RemoveMember(groupId, caller);
                    return;
                }
                foreach (int id in store.Members[groupId].Keys)
                {
                    Send(id, "TaskGroupDeletedEvent", groupId);
                    store.Invitations.Remove((groupId, id));
                }
                foreach (Task task in store.Tasks.Values.Where(t => t.GroupId == groupId).ToArray())
                {
                    RemoveTask(task.Id);
                }
                store.Groups.Remove(groupId);
                store.Members.Remove(groupId);
            }
        }

        public void InviteAccountToTaskGroup(Session session, string userName, int groupId)
        {
            lock (store)
            {
                int caller = Caller(session);
                TaskGroup group = Group(caller, groupId);
                TodoAccount invitee = store.Get(userName);
                if (store.Members[groupId].ContainsKey(invitee.Id))
                {
                    throw new Exception(String.Format("{0} is already a member of this list.", invitee.UserName));
                }
                TaskGroupMember member = new TaskGroupMember(invitee.Id);
                store.Members[groupId].Add(invitee.Id, member);
                ToMembers(groupId, "TaskGroupMemberAddedEvent", groupId, member);

                TodoAccount invitor = store.Accounts[caller];
                TaskGroupInvitation invitation = new TaskGroupInvitation(caller, invitor.UserName, invitor.ImageFileName, DateTime.Now, new TaskGroup(group));
                store.Invitations[(groupId, invitee.Id)] = invitation;
                Send(invitee.Id, "TaskGroupInviteEvent", invitation);
            }
        }

        public TaskGroupInvitation[] GetTaskGroupInvitations(Session session)
        {
            lock (store)
            {
                int caller = Caller(session);
                return store.Invitations.Where(i => i.Key.AccountId == caller).Select(i => i.Value).ToArray();
            }
        }

        public void RespondToTaskGroupInvitation(Session session, int groupId, bool accept)
        {
            lock (store)
            {
                int caller = Caller(session);
                TaskGroupInvitation invitation;
                if (!store.Invitations.TryGetValue((groupId, caller), out invitation))
                {
                    throw new Exception("There is no such invitation.");
                }
                if (accept)
                {
                    store.Invitations.Remove((groupId, caller));
                    TaskGroupMember member = new TaskGroupMember(caller, DateTime.Now);
                    store.Members[groupId][caller] = member;
                    Send(caller, "TaskGroupAddedEvent", GroupSchemaOf(groupId));
                    ToMembers(groupId, "TaskGroupMemberAddedEvent", groupId, member);
                }
                else
                {
                    RemoveMember(groupId, caller);
                }

                TodoAccount from = store.Accounts[caller];
                DateTime now = DateTime.Now;
                string text = String.Format("{0} has {1} your invitation to join the {2} list.", from.UserName, accept ? "accepted" : "declined", invitation.TaskGroup.Name);
                AccountMessage message = new AccountMessage(store.NextId(), invitation.InvitorId, caller, text, now, now,
                                                            invitation.Invitor, from.UserName, from.ImageFileName);
                store.Messages.Add(message.Id, message);
                Send(message.ToAccountId, "AccountMessageEvent", message);
            }
        }

        public void UnassignAccountFromTaskGroup(Session session, int groupId, int accountId)
        {
            lock (store)
            {
                Group(Caller(session), groupId);
                RemoveMember(groupId, accountId);
            }
        }

        /// <summary>
        /// Stores the task (a new one gets its id and the last place). With a date, its state and assignee
        /// go to the ReaccuringTaskState of that day instead.
        /// </summary>
        public Task SetTask(Session session, Task task, DateTime date)
        {
            lock (store)
            {
                int caller = Caller(session);
                DateTime now = DateTime.Now;
                Task stored = task.Id == 0 ? null : Find(caller, task.Id);
                if (stored == null)
                {
                    Group(caller, task.GroupId);
                    stored = new Task(task);
                    stored.Id = store.NextId();
                    stored.SortOrder = (short)(store.Tasks.Values.Where(t => t.GroupId == task.GroupId).Select(t => t.SortOrder).DefaultIfEmpty().Max() + 1);
                    stored.DateCreated = now;
                    stored.DateStateUpdated = now;
                    store.Tasks.Add(stored.Id, stored);
                }
                else
                {
                    Task old = new Task(stored);
                    stored.CopyFrom(task);
                    stored.GroupId = old.GroupId;
                    if (date != default(DateTime))
                    {
                        stored.State = old.State;
                        stored.AssignedId = old.AssignedId;
                    }
                    if (stored.State != old.State)
                    {
                        stored.DateStateUpdated = now;
                    }
                }
                stored.DateUpdated = now;

                ReaccuringTaskState rts = null;
                if (date != default(DateTime))
                {
                    rts = store.States.Values.FirstOrDefault(r => r.TaskId == stored.Id && r.Date.Date == date.Date);
                    if (rts == null)
                    {
                        rts = new ReaccuringTaskState(store.NextId(), stored.Id, 0, 0, date.Date);
                        store.States.Add(rts.Id, rts);
                    }
                    rts.State = task.State;
                    rts.AssignedId = task.AssignedId;
                    rts = new ReaccuringTaskState(rts);
                }

                Task result = Copy(stored);
                ToMembers(stored.GroupId, "TaskUpdatedEvent", result, rts);
                return result;
            }
        }

        /// <summary>
        /// Moves the task to place task.SortOrder of its list.
        /// </summary>
        public void SetSortOrder(Session session, Task task)
        {
            lock (store)
            {
                Task stored = Find(Caller(session), task.Id);
                List<Task> list = store.Tasks.Values.Where(t => t.GroupId == stored.GroupId && t != stored).OrderBy(t => t.SortOrder).ToList();
                Reorder(list, stored, task.SortOrder, false);
            }
        }

        /// <summary>
        /// Places the scheduled task after afterTaskId (0 = first) among the caller's scheduled tasks.
        /// </summary>
        public void SetSortOrderEx(Session session, int taskId, int afterTaskId)
        {
            lock (store)
            {
                int caller = Caller(session);
                Task stored = Find(caller, taskId);
                int[] groupIds = GroupsOf(caller);
                List<Task> list = store.Tasks.Values.Where(t => t.Schedule != null && t != stored && groupIds.Contains(t.GroupId)).OrderBy(t => t.SortOrderEx).ToList();
                Reorder(list, stored, list.FindIndex(t => t.Id == afterTaskId) + 1, true);
            }
        }

        public void DeleteTask(Session session, Task task)
        {
            lock (store)
            {
                Task stored = Find(Caller(session), task.Id);
                RemoveTask(stored.Id);
                ToMembers(stored.GroupId, "TaskDeletedEvent", stored.GroupId, stored.Id);
            }
        }

        public string[] GetSoundThemesNames()
        {
            return new[] { "Default" };
        }

        public FileContents GetThemeSound(string theme, byte type)
        {
            return Sound(type);
        }

        public FileContents GetAccountSound(int accountId, byte type)
        {
            return Sound(type);
        }

        static FileContents Sound(byte type)
        {
            return new FileContents { FileName = (SoundTypes)type + ".wav", Bytes = Media.Beep() };
        }

        /// <summary>
        /// The session's account id; remembers the session for events.
        /// </summary>
        int Caller(Session session)
        {
            int id = session.AuthenticationProtocol?.UserId ?? 0;
            if (id == 0)
            {
                throw new Exception("Not logged in.");
            }
            List<Session> list;
            if (!sessions.TryGetValue(id, out list))
            {
                sessions[id] = list = new List<Session>();
            }
            if (!list.Contains(session))
            {
                list.Add(session);
            }
            return id;
        }

        void Send(int accountId, string eventName, params object[] args)
        {
            List<Session> list;
            if (sessions.TryGetValue(accountId, out list))
            {
                list.RemoveAll(s => !s.IsConnected);
                foreach (Session session in list)
                {
                    RemoteObjectAccessProtocolServer.TriggerEvent(session, "TodoObject", eventName, args);
                }
            }
        }

        void ToMembers(int groupId, string eventName, params object[] args)
        {
            foreach (TaskGroupMember member in store.Members[groupId].Values.Where(m => m.HasJoined))
            {
                Send(member.Id, eventName, args);
            }
        }

        int[] GroupsOf(int accountId)
        {
            return store.Members.Where(g => g.Value.TryGetValue(accountId, out TaskGroupMember m) && m.HasJoined).Select(g => g.Key).ToArray();
        }

        TaskGroup Group(int caller, int groupId)
        {
            if (!GroupsOf(caller).Contains(groupId))
            {
                throw new Exception("You are not a member of this list.");
            }
            return store.Groups[groupId];
        }

        Task Find(int caller, int taskId)
        {
            Task task;
            if (!store.Tasks.TryGetValue(taskId, out task))
            {
                throw new Exception("This task no longer exists.");
            }
            Group(caller, task.GroupId);
            return task;
        }

        Task Copy(Task task)
        {
            return new Task(task) { GroupName = store.Groups[task.GroupId].Name };
        }

        GroupSchema GroupSchemaOf(int groupId)
        {
            Task[] tasks = store.Tasks.Values.Where(t => t.GroupId == groupId).OrderBy(t => t.SortOrder).Select(Copy).ToArray();
            return new GroupSchema
            {
                Group = new TaskGroup(store.Groups[groupId]),
                Members = store.Members[groupId].Values.ToDictionary(m => m.Id, m => new TaskGroupMember(m)),
                Tasks = tasks,
                ReaccuringTaskStates = store.States.Values.Where(r => tasks.Any(t => t.Id == r.TaskId)).Select(r => new ReaccuringTaskState(r)).ToList()
            };
        }

        void RemoveTask(int taskId)
        {
            store.Tasks.Remove(taskId);
            foreach (ReaccuringTaskState rts in store.States.Values.Where(r => r.TaskId == taskId).ToArray())
            {
                store.States.Remove(rts.Id);
            }
        }

        /// <summary>
        /// Takes the account off the list: the list is gone for it, the others see it leave.
        /// </summary>
        void RemoveMember(int groupId, int accountId)
        {
            store.Members[groupId].Remove(accountId);
            store.Invitations.Remove((groupId, accountId));
            Send(accountId, "TaskGroupDeletedEvent", groupId);
            ToMembers(groupId, "TaskGroupMemberRemovedEvent", groupId, accountId);
        }

        /// <summary>
        /// Puts the task at index in the list, renumbers the list and announces each task whose place changed.
        /// </summary>
        void Reorder(List<Task> list, Task task, int index, bool sortOrderEx)
        {
            list.Insert(Math.Clamp(index, 0, list.Count), task);
            for (short i = 0; i < list.Count; i++)
            {
                Task t = list[i];
                if ((sortOrderEx ? t.SortOrderEx : t.SortOrder) != i)
                {
                    if (sortOrderEx)
                    {
                        t.SortOrderEx = i;
                    }
                    else
                    {
                        t.SortOrder = i;
                    }
                    ToMembers(t.GroupId, "TaskUpdatedEvent", Copy(t), null);
                }
            }
        }
    }
}
