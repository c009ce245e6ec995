/*
 * Two tests that need no database. The first drives SimpleDataCache through global and per-user
 * entries and their expiry. The second walks PasswordHandler through keeping, clearing and reusing
 * a password held by a small element class.
 */
using System;
using EvneNo.Console;
using Xunit;

public class CacheAndPasswordTests
{
    class Element : IElementWithPassword
    {
        public string Password { get; set; }
    }

    [Fact]
    public void CacheKeepsAnEntryUntilItExpiresAndKeepsAnEntryWithoutExpiry()
    {
        IDataCache cache = new SimpleDataCache();
        var calls = 0;
        // The creator increments calls each time it runs, so the value shows how often the cache
        // rebuilt the entry: v1 twice means the second get was served from the cache.
        Func<CacheCreationResult<string>> creator = () => new CacheCreationResult<string>("v" + ++calls, TimeSpan.FromMinutes(5));
        Assert.Equal("v1", cache.GetGlobal("cache-test", creator));
        Assert.Equal("v1", cache.GetGlobal("cache-test", creator));
        // Storing the entry with an expiry one second in the past makes the next get rebuild it,
        // giving v2.
        cache.SetGlobal("cache-test", "old", DateTime.Now.AddSeconds(-1));
        Assert.Equal("v2", cache.GetGlobal("cache-test", creator));
        // With no creator, a missing key returns null.
        Assert.Null(cache.GetGlobal<string>("cache-missing", null));
        Assert.Equal("u1", cache.GetUser("cache-user", () => "u1"));
        Assert.Equal("u1", cache.GetUser("cache-user", () => "u2"));
        // Giving both an absolute expiry and a sliding span is rejected, and the stored v2
        // survives the failed call.
        Assert.Throws<ArgumentException>(() => cache.SetGlobal("cache-test", "x", DateTime.Now, TimeSpan.FromMinutes(1)));
        Assert.Equal("v2", cache.GetGlobal<string>("cache-test", null));
    }

    [Fact]
    public void PasswordHandlerSavesNoClearedPasswordAndKeepsTheChangeFlag()
    {
        var element = new Element { Password = "secret" };
        // With no existing handler, SetValue wraps the element's current password, and that
        // password is the one to save.
        var handler = PasswordHandler.SetValue(element, null);
        Assert.Equal("secret", handler.GetPasswordToSave());
        handler.ChangePassword = true;
        handler.ResetPassword();
        Assert.False(handler.HasPassword);
        // After ResetPassword with ChangePassword set, the password to save is null.
        Assert.Null(handler.GetPasswordToSave());
        Assert.Same(handler, PasswordHandler.SetValue(element, handler));
        // For a different element, the handler passed in still carries ChangePassword as true.
        Assert.True(PasswordHandler.SetValue(new Element(), handler).ChangePassword);
    }
}
