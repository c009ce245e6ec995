using System;

namespace EvneNo.Security
{
    /// <summary>A console user. The user signed in on the current thread is <see cref="Current"/>.</summary>
    public class SystemUser
    {
        [ThreadStatic]
        static SystemUser current;

        public SystemUser(Guid id, string name, bool isLocked)
        {
            Id = id;
            Name = name;
            IsLocked = isLocked;
        }

        public Guid Id { get; }

        public string Name { get; }

        public bool IsLocked { get; set; }

        /// <summary>The user signed in on this thread; null when nobody is.</summary>
        public static SystemUser Current
        {
            get { return current; }
            set { current = value; }
        }

        public static Guid? CurrentUserId => current?.Id;
    }
}
