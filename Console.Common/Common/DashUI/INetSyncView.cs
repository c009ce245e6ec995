/*
 * A sync screen. Callers plug in button handlers, a running check, a three-flag load function and
 * a report sink as delegates, then feed it file entries, report lines and progress percentages.
 * GetItems returns the entries as checkable list items, and SetPanel, SetLicMessage and
 * SetVALBERIOBtnNames change what is shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Console.Common.DashUI
{
    public interface INetSyncView : IAppView
    {
        Action Btn2Click { get; set; }
        string Btn2Text { get; set; }
        Action Btn3Click { get; set; }
        Func<bool> IsRunning { get; set; }
        Func<bool, bool, bool, bool> Load { get; set; }
        Action<string> Report { get; set; }

        void AddFileToListBox(string name, object task);
        void AddReport(string msg);
        void AddReport(string msg, object obj);
        void AppendReport(string message);
        void ClearReportItems();
        List<Console.Common.Common.ICFListItem> GetItems();
        void Init(Color select);
        bool LoadTasks(bool reload);
        void ReportProgress(int percent);
        void SetVALBERIOBtnNames(string n1, string n2, string n3);
        void SetLicMessage(string s);
        void SetPanel(int type);

    }
}
