/*
 * Sets up the application at startup. It hooks the global exception handler, builds the phone
 * frame and makes sure the local database file exists, adding five starting tags the first time.
 * It then creates the shared ViewModel that pages read through App.VM, records whether the dark or
 * light theme is active, and starts a timer that keeps XNA framework services updated. The frame
 * is created at once but shown only after its first navigation completes, so the startup screen
 * stays visible until then.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;

using VoiceNotes.Model;

namespace VoiceNotes
{
    public partial class App : Application
    {
        /// <summary>
        /// 提供简便的 MainViewModel 数据访问。
        /// </summary>
        private static ViewModel vm = null;
        /// <summary>
        /// Set once in the constructor and read-only afterwards; it is null until the constructor
        /// has run.
        /// </summary>
        public static ViewModel VM
        {
            get
            {
                return vm;
            }
        }

        /// <summary>
        /// 当前主题："dark" 或 "light"。
        /// </summary>
        public static string Theme = null;

        /// <summary>
        /// 提供对电话应用程序的根框架的轻松访问。
        /// </summary>
        /// <returns>电话应用程序的根框架。</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public App()
        {
            // 全局的未捕获异常处理程序
            UnhandledException += Application_UnhandledException;

            // 标准 Silverlight 初始化
            InitializeComponent();

            // 特定于电话的初始化
            InitializePhoneApplication();

            // The same connection string is used for the one-off setup context below and for the
            // ViewModel's long-lived context, so both point at the same database file in isolated
            // storage.
            string strConnection = "Data Source=isostore:/moDB.sdf";

            ///保证数据库已经创建
            using (BaseData db = new BaseData(strConnection))
            {
                // Seeding happens only when the database file is first created, so the five
                // default tags are added once and are not re-added on later launches.
                if (!db.DatabaseExists())
                {
                    db.CreateDatabase();
                    db.tbTag.InsertOnSubmit(new VoiceNotes.Model.Tag {TagName="备忘录"});
                    db.tbTag.InsertOnSubmit(new VoiceNotes.Model.Tag { TagName = "会议记录" });
                    db.tbTag.InsertOnSubmit(new VoiceNotes.Model.Tag { TagName = "待办事项" });
                    db.tbTag.InsertOnSubmit(new VoiceNotes.Model.Tag { TagName = "买东西" });
                    db.tbTag.InsertOnSubmit(new VoiceNotes.Model.Tag { TagName = "其他类别" });

                    // Nothing is written until SubmitChanges, which also gives each new tag its
                    // generated TagId.
                    db.SubmitChanges();
                }
            }

            ///创建viewmodel并加载数据到viewmodel
            vm = new ViewModel(strConnection);
            // Loading runs after the database check so its queries find the tables; pages that
            // bind to VM.ItemsVoice or VM.ItemsTag rely on them being filled here.
            vm.LoadDataFromDB();

            // 调试时显示图形性能剖析
            if (Debugger.IsAttached)
            {
                // 显示当前帧速率计数器
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // 禁用应用程序空闲检测(即使在调试时也允许空闲检测), 
                //   以便查看应用程序活动的这个区域。
                Microsoft.Phone.Shell.PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

            // 根据当前主题设置 Theme
            Theme = (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] == Visibility.Visible ? "dark" : "light";

            // 启用 XNA/Silverlight 的框架分配
            DispatcherTimer timer = new DispatcherTimer();
            // 50 ms gives about 20 updates per second; FrameworkDispatcher.Update has to be pumped
            // regularly for XNA services such as audio to work in a Silverlight app.
            timer.Interval = TimeSpan.FromMilliseconds(50.0);
            timer.Tick += delegate
            {
                try
                {
                    // Any exception from an update is swallowed so the timer keeps ticking.
                    FrameworkDispatcher.Update();
                }
                catch
                {
                }
            };
            timer.Start();
        }

        // 应用程序启动(例如，从“开始”菜单启动)时执行的代码
        // 此代码在重新激活应用程序时不执行
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // 应用程序激活(已启动到前台)时执行的代码
        // 此代码在首次启动应用程序时不执行
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // 应用程序停用(发送到后台)时执行的代码
        // 此代码在应用程序关闭时不执行
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // 应用程序终止(例如，用户按“后退”按钮，而此时尚未创建其他页)时执行的代码
        // 此代码在重新激活应用程序时不执行
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // 导航到失败时执行的代码
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 导航已失败；强行进入调试器
                Debugger.Break();
            }
        }

        // 出现未处理的异常时执行的代码
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // 出现未处理的异常；强行进入调试器
                Debugger.Break();
            }
        }

        #region 电话应用程序初始化

        // 避免双重初始化
        private bool phoneApplicationInitialized = false;

        // 请勿向此方法中添加任何其他代码
        private void InitializePhoneApplication()
        {
            // Checks the flag set below, so a repeated call leaves the single frame and its
            // handlers untouched.
            if (phoneApplicationInitialized)
                return;

            // 创建框架但先不将它设置为 RootVisual；这允许初始
            // 屏幕保持活动状态，直到准备呈现应用程序时为止。
            RootFrame = new TransitionFrame();
            // RootVisual is assigned in this handler on the first navigation, and the handler then
            // unsubscribes itself.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航失败
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 确保我们未再次初始化
            phoneApplicationInitialized = true;
        }

        // 请勿向此方法中添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 将此设置为在初始化完成时执行以允许绘制 UI
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 删除此处理程序，因为不再需要它
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
