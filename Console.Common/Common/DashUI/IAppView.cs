/*
 * The base screen contract: control members plus building from AppInfo, paging, moving and a
 * state.
 */
using System;

namespace Console.Common.DashUI
{
    public interface IAppView: Console.Common.Common.IControl, IDisposable
    {
        void CreateNewControls(Model.AppInfo info);
        void EnablePages(bool enable);
        void MoveTo(object o); 
        int PageCount();
        void SetState(int state);
    }
}
