/*
 * Drives one shared progress window for background tasks: callers start with Begin or BeginSync,
 * report lines with AddItem or Append, and finish with one of the Done methods. The non-Sync
 * methods queue each window change on a ThreadSafeQueue, and the queued work marshals it onto the
 * form's thread with Invoke. The Sync methods touch the form directly, so WinForms requires them
 * to run on its UI thread. IsLoading and the cancel flag are shared statics that Show passes to
 * the form. Init must run first, because most members use the form and the loading callback it
 * sets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Console.Core.Lanuages;
using Console.Core.Sync.Tools;

namespace Console.Core.Sync.SubControls
{
    internal static class TaskReport
    {
        /// <summary>
        /// Set only by Begin with a non-null action, and cleared by every finish path and by
        /// Cancel, so one Begin fires its cancel action at most once.
        /// </summary>
        private static bool _canCancel;
        public static bool IsLoading { get; private set; }
        private static Action CancelAction;
        private static Control _parent;
        /// <summary>
        /// UI线程处理
        /// </summary>
        private static ThreadSafeQueue _queue;
        private static FormProgress _form;
        /// <summary>
        /// Called with true when a task starts and false when it ends; the non-Sync paths post it
        /// to the parent's thread with BeginInvoke.
        /// </summary>
        private static Action<bool> LoadingAction;

        /// <summary>
        /// 初始化，在主窗体Load的时候初始化
        /// </summary>
        /// <param name="parent">父窗口</param>
        public static void Init(Control parent, Action<bool> additionaLoadingUI)
        {
            _form = new FormProgress();
            // Reading Handle creates the window handle now, because Control.Invoke needs a handle
            // and the form has not been shown yet.
            var h = _form.Handle;
            _parent = parent;
            LoadingAction = additionaLoadingUI;
            _queue = new ThreadSafeQueue();
        }
        /// <summary>
        /// 开始一个任务
        /// </summary>
        /// <param name="item"></param>
        public static void Begin(string item, Action cancelAction = null)
        {
            CancelAction = cancelAction;
            _canCancel = cancelAction != null;
            IsLoading = true;
            if (item != null)
            {
                // The new line is queued before the Show call below, so it is submitted to the
                // queue first.
                _queue?.QueueWork(() =>
                {
                    _form?.Invoke(new Action(() =>
                    {
                        _form.AddItem(true, item);
                    }));
                });
            }
            Show();
            // BeginInvoke posts the callback to the parent's thread and returns without waiting
            // for it.
            _parent?.BeginInvoke(LoadingAction, true);
        }
        /// <summary>
        /// 开始一个任务，同步
        /// </summary>
        /// <param name="item"></param>
        public static void BeginSync(string item)
        {
            // A synchronous task never offers cancel.
            _canCancel = false;
            IsLoading = true;
            _form.AddItem(true, item);
            ShowSync();
            LoadingAction.Invoke(true);

        }
        public static void AddItemSync(string item)
        {
            _form.AddItem(false, item);
        }
        /// <summary>
        /// 添加任务
        /// </summary>
        /// <param name="item"></param>
        public static void AddItem(string item)
        {
            _queue?.QueueWork(() =>
            {
                _form?.Invoke(new Action(() =>
                {
                    _form.AddItem(false, item);
                }));
            });
        }
        /// <summary>
        /// 追加新行，并跟随添加
        /// </summary>
        /// <param name="msg"></param>
        public static void Append(params string[] msg)
        {
            _queue?.QueueWork(() =>
            {
                _form?.Invoke(new Action(() =>
                {
                    _form.AppendLastItem(msg);
                }));
            });
        }
        /// <summary>
        /// 任务完成
        /// </summary>
        public static void DoneNoUI()
        {
            __Done__(false, true, null, false);
        }
        /// <summary>
        /// 任务完成
        /// </summary>
        /// <param name="item">结果的文本</param>
        public static void Done(string item)
        {
            __Done__(true, true, item, false);
        }

        /// <summary>
        /// Hides the window whatever the TaskAutoClose setting says.
        /// </summary>
        public static void DoneAndClose(string item)
        {
            _canCancel = false;
            IsLoading = false;
            if (item != null)
            {
                AddItem(item);
            }
            Close();
            _parent?.BeginInvoke(LoadingAction, false);
        }
        /// <summary>
        /// 任务完成，并且添加追加到最后一项
        /// </summary>
        /// <param name="item"></param>
        public static void DoneAppend(string item)
        {
            __Done__(true, true, item, true);
        }

        /// <summary>
        /// 任务完成
        /// </summary>
        /// <param name="item">结果的文本</param>
        public static void DoneSync(string item)
        {
            _canCancel = false;
            IsLoading = false;
            if (item != null)
            {
                AddItemSync(item);
            }
            Close();
            _parent?.BeginInvoke(LoadingAction, false);
        }
        /// <summary>
        /// 非窗体完成，不弹出窗体
        /// </summary>
        /// <param name="item"></param>
        /// <param name="append"></param>
        public static void DoneNoAlert(string item, bool append)
        {
            __Done__(true, false, item, append);
        }
        /// <summary>
        /// 完成
        /// </summary>
        /// <param name="ui">是否需要界面显示</param>
        /// <param name="item">结果的文本</param>
        /// <param name="append">True:追加到最后以项，False:新起一行</param>
        public static void __Done__(bool ui, bool alert, string item, bool append)
        {
            _canCancel = false;
            IsLoading = false;
            if (item != null)
            {
                if (append)
                {
                    Append(item);
                }
                else
                {
                    AddItem(item);
                }
            }
            if (ui)
            {
                if (DC.Cfg.GetBoolValue("TaskAutoClose"))
                {
                    Close();
                }
                else
                {
                    if (alert)
                    {
                        Show();
                    }
                }
            }
            // Every path reports loading as finished, including the one that leaves the window
            // alone.
            _parent?.BeginInvoke(LoadingAction, false);
        }
        private static void Close()
        {
            // Hiding is queued, so it is submitted after any lines queued before it.
            _queue?.QueueWork(() =>
            {
                _form?.Invoke(new Action(() =>
                {
                    _form.Hide();
                }));
            });
        }
        /// <summary>
        /// 取消操作
        /// </summary>
        public static void Cancel()
        {
            // Cancel does nothing when the task has no cancel action or was already cancelled or
            // finished.
            if (_canCancel)
            {
                _canCancel = false;
                CancelAction.Invoke();
            }
        }
        /// <summary>
        /// 显示
        /// </summary>
        public static void ShowSync()
        {
            // Nothing is shown while there is no parent or the parent is hidden.
            if (_parent == null || !_parent.Visible)
            {
                return;
            }
            if (!_form.Visible)
            {
                _form.Show();
                // The window is centred on the parent. For example, with parent Left 100, parent
                // Width 800 and form Width 400, x is 100 + 400 − 200 = 300.
                _form.Location = new Point(_parent.Left + _parent.Width / 2 - _form.Width / 2, _parent.Top + _parent.Height / 2 - _form.Height / 2);
                _form.Progress(IsLoading, _canCancel);
            }
            else
            {
                // A window that is already visible is restored from minimized and brought forward,
                // then its progress state is refreshed.
                _form.WindowState = FormWindowState.Normal;

                _form.BringToFront();
                _form.Progress(IsLoading, _canCancel);
            }
        }
        public static void CloseSync()
        {
            // Hides the form directly, so this must run on the form's UI thread.
            _form.Hide();
        }
        /// <summary>
        /// 显示
        /// </summary>
        public static void Show()
        {
            _queue?.QueueWork(() =>
            {
                // This check runs inside the queued work but outside the Invoke, so it reads the
                // parent's Visible from the queue's thread.
                if (_parent == null || !_parent.Visible)
                {
                    return;
                }
                _form?.Invoke(new Action(() =>
                {
                    if (!_form.Visible)
                    {
                        _form.Show();
                        _form.Location = new Point(_parent.Left + _parent.Width / 2 - _form.Width / 2, _parent.Top + _parent.Height / 2 - _form.Height / 2);
                        // IsLoading and _canCancel are read when this work runs, not when Show was
                        // called, so a Done that runs in between is reflected here.
                        _form.Progress(IsLoading, _canCancel);
                    }
                    else
                    {
                        _form.WindowState = FormWindowState.Normal;

                        _form.BringToFront();
                        _form.Progress(IsLoading, _canCancel);
                    }
                }));
            });
        }
    }
}
