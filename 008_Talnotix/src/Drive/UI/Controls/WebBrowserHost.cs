/*
 * Wraps a Windows Forms WebBrowserEx inside a WPF WindowsFormsHost and shows a loading label in
 * its place until a page finishes loading. The constructor builds a Grid holding the label and the
 * forms host, adds it to the given host collection, and resizes to follow a Panel parent. Navigate
 * shows the label, hides the browser and starts loading with the current proxy credentials.
 * OnDocumentCompleted swaps the two back and raises the load-completed event, while
 * OnNavigateError cancels the failed navigation and raises the failure event with a connection
 * mode. Handlers live in two delegate fields changed without locks, and Dispose unhooks the
 * browser events before disposing the browser and host.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Talnotix.Common.Log;
using Talnotix.Database;
using Talnotix.Tools.DataTransfer.Pools;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Label = System.Windows.Controls.Label;
using Panel = System.Windows.Controls.Panel;
using VerticalAlignment = System.Windows.VerticalAlignment;


namespace Talnotix.Drive.UI.Controls {

	/// <summary>
	/// Просто стандартный класс обучения обертка для просмотра любой веб страницы по ее URI в WinForms контроле.
	/// </summary>
	internal class WebBrowserHost
    {
        /// <summary>
        /// Shared by all instances and set only by the static constructor at the end of the class;
        /// instances prefix their log lines with m_Name.
        /// </summary>
        private static readonly ILog s_Log;

        #region Events
        /// <summary>
        /// Событие завершения загрузки.
        /// </summary>
        public delegate void LoadCompletedEventHandler(object sender, WebBrowserLoadCompletedEventArgs e);
        /// <summary>
        /// Handlers for the load-completed event, raised only from OnDocumentCompleted.
        /// </summary>
        private LoadCompletedEventHandler m_LoadCompleted;
        /// <summary>
        /// Adds a handler without a lock. It combines the new handler with a snapshot and publishes
        /// the result with CompareExchange, retrying when another thread changed the field in
        /// between. For example, if a second add lands after the snapshot, CompareExchange returns
        /// that newer value, the loop sees it differs from the snapshot and combines again, so
        /// neither handler is lost.
        /// </summary>
        public void AddLoadCompletedHandler(LoadCompletedEventHandler handler)
        {
            LoadCompletedEventHandler handlers = this.m_LoadCompleted;
            LoadCompletedEventHandler previousHandlers;
            do
            {
                previousHandlers = handlers;
                LoadCompletedEventHandler value = (LoadCompletedEventHandler)Delegate.Combine(previousHandlers, handler);
                // CompareExchange stores value only if the field still equals previousHandlers and
                // always returns what the field held before, so the loop ends once that matches
                // the snapshot.
                handlers = Interlocked.CompareExchange<LoadCompletedEventHandler>(ref this.m_LoadCompleted, value, previousHandlers);
            }
            while (handlers != previousHandlers);
        }
        /// <summary>
        /// Same retry loop as the add method, but with Delegate.Remove. Removing a handler that is
        /// not present leaves the list unchanged, and removing the last one leaves the field null,
        /// which the ?.Invoke calls tolerate.
        /// </summary>
        public void RemoveLoadCompletedHandler(LoadCompletedEventHandler handler)
        {
            LoadCompletedEventHandler handlers = this.m_LoadCompleted;
            LoadCompletedEventHandler previousHandlers;
            do
            {
                previousHandlers = handlers;
                LoadCompletedEventHandler value = (LoadCompletedEventHandler)Delegate.Remove(previousHandlers, handler);
                handlers = Interlocked.CompareExchange<LoadCompletedEventHandler>(ref this.m_LoadCompleted, value, previousHandlers);
            }
            while (handlers != previousHandlers);
        }


        /// <summary>
        /// Handlers for the load-failure event, raised only from OnNavigateError with a WebBrowserFailedEventArgs that
        /// carries the connection mode.
        /// </summary>
        public delegate void FailedEventHandler(object sender, WebBrowserFailedEventArgs e);
        /// <summary>
        /// Событие отмены загрузки страницы.
        /// </summary>
        private FailedEventHandler m_Failed;
        /// <summary>
        /// Mirrors AddLoadCompletedHandler for the failure event, using the same compare-and-swap
        /// retry loop.
        /// </summary>
        public void AddFailedHandler(FailedEventHandler handler)
        {
            FailedEventHandler handlers = this.m_Failed;
            FailedEventHandler previousHandlers;
            do
            {
                previousHandlers = handlers;
                FailedEventHandler value = (FailedEventHandler)Delegate.Combine(previousHandlers, handler);
                handlers = Interlocked.CompareExchange<FailedEventHandler>(ref this.m_Failed, value, previousHandlers);
            }
            while (handlers != previousHandlers);
        }
        /// <summary>
        /// Removes a failure handler with the same retry loop; the field becomes null once the last
        /// handler is gone.
        /// </summary>
        public void RemoveFailedHandler(FailedEventHandler handler)
        {
            FailedEventHandler handlers = this.m_Failed;
            FailedEventHandler previousHandlers;
            do
            {
                previousHandlers = handlers;
                FailedEventHandler value = (FailedEventHandler)Delegate.Remove(previousHandlers, handler);
                handlers = Interlocked.CompareExchange<FailedEventHandler>(ref this.m_Failed, value, previousHandlers);
            }
            while (handlers != previousHandlers);
        }
        #endregion

        #region Property
        /// <summary>
        /// Получить или установить js функции для работы со страницей.
        /// </summary>
        private IEmbeddedWebBrowserJsHandler m_JsHandler;
        /// <summary>
        /// Returns whatever SetJsHandler last stored, or null until it has been called.
        /// </summary>
        public IEmbeddedWebBrowserJsHandler GetJsHandler()
		{
			return m_JsHandler;
        }
        /// <summary>
        /// Stores the handler and also hands it to the browser as ObjectForScripting, so page
        /// scripts reach it through window.external. The getter and the page stay in step only
        /// because both are set together here.
        /// </summary>
        public void SetJsHandler(IEmbeddedWebBrowserJsHandler handler)
        {
            m_JsHandler = handler;
            m_Browser.ObjectForScripting = m_JsHandler;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Set once by Dispose so that later calls return at once.
        /// </summary>
        bool m_Disposed = false;
        readonly WebBrowserMessages m_Messages;
        readonly string m_Name;
        /// <summary>
        /// When false, OnNavigating cancels navigations to one configured scheme. When true,
        /// OnDocumentCompleted also accepts documents with that scheme.
        /// </summary>
        readonly bool m_AllowScheme;
        readonly System.Windows.Forms.Integration.WindowsFormsHost m_FormsHost;
        readonly WebBrowserEx m_Browser;
        readonly Label m_LoadingLabel;
        #endregion

        #region Constructor

        /// <summary>
        /// Новый экземпляр <see cref="WebBrowserHost"/>
        /// </summary>
        /// <param name="host">Контэйнер дочерних форм.</param>
        /// <param name="scrollBarsEnabled">Включить скроллинг.</param>
        /// <param name="name">Имя для журнала.</param>
        public WebBrowserHost(UIElementCollection host, WebBrowserMessages messages, string userAgent, bool browserOption, bool scrollBarsEnabled, string name = "Embedded browser", bool allowScheme = false)
        {
            ConfigConfiguration.ResetBroadcaster();
            m_Messages = messages;
            m_Name = name;
            m_AllowScheme = allowScheme;
            //Визарка обертка для контрола.
            m_LoadingLabel = new Label
            {
                Content = messages.GetLoadingLabel(),
                FontSize = 16d,
                Foreground = SystemColors.MenuHighlightBrush,
                Margin = new Thickness(0d, 0d, 0d, 16d),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                Visibility = Visibility.Visible,
            };
            // Starts hidden, so only the loading label shows until the first accepted document
            // completes. It is aligned top-left because OnParentSizeChanged sets its width and
            // height explicitly.
            m_FormsHost = new System.Windows.Forms.Integration.WindowsFormsHost()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Visibility = Visibility.Hidden,
                Background = SystemColors.WindowBrush
            };
            // browserOption goes straight to WebBrowserEx. The context menu and drag-and-drop are
            // off, while keyboard shortcuts stay on.
            m_Browser = new WebBrowserEx(browserOption)
            {
                ScrollBarsEnabled = scrollBarsEnabled,
                Visible = true,
                IsWebBrowserContextMenuEnabled = false,
                WebBrowserShortcutsEnabled = true,
                ScriptErrorsSuppressed = false,
                AllowWebBrowserDrop = false,
                Dock = System.Windows.Forms.DockStyle.Fill,
            };
            m_Browser.UserAgent = userAgent;
            // Dispose removes these three handlers again, so any handler added here needs a
            // matching removal there.
            m_Browser.DocumentCompleted += OnDocumentCompleted;
            m_Browser.NavigateError += OnNavigateError;
            m_Browser.Navigating += OnNavigating;
            m_FormsHost.Child = m_Browser;

            // Label and forms host share the single grid cell, and the forms host, added later,
            // draws over the label; visibility decides which one is seen.
            Grid grid = new Grid() { Background = SystemColors.WindowBrush };
			grid.Children.Add(m_LoadingLabel);
			grid.Children.Add(m_FormsHost);

			// With a null host the grid is never attached, its Parent stays null and no size
			// tracking is set up.
			if (host != null)
			{
				host.Add(grid);
			}

			// Parent is read only after the add, so it reflects the owner of the host collection,
			// if any.
			DependencyObject parent = grid.Parent;
			// Only a Panel parent is followed, since Panel exposes the Width and Height used by
			// OnParentSizeChanged.
			if (parent is Panel panelContainer)
			{
				panelContainer.SizeChanged += OnParentSizeChanged;
			}

			s_Log.Info(m_Name + DescriptorConfiguration.SelectConsumer(14600));

			// A local function so it can capture grid and panelContainer; it is only subscribed
			// inside the Panel branch, where panelContainer is assigned.
			void OnParentSizeChanged(object sender, SizeChangedEventArgs args)
			{
				try
				{
					// Example: for an 800 by 600 panel, the grid becomes 800 by 600. With a
					// 17-pixel vertical scroll bar, the forms host is 783 wide, and its height is
					// 600 minus the caption height and the horizontal scroll bar height. An
					// exception skips the remaining assignments and is only logged.
					grid.Width = panelContainer.Width;
					m_FormsHost.Width = grid.Width - SystemParameters.VerticalScrollBarWidth;
					grid.Height = panelContainer.Height;
					m_FormsHost.Height = grid.Height - SystemParameters.WindowCaptionHeight - SystemParameters.HorizontalScrollBarHeight;
				}
				catch (Exception e)
				{
					s_Log.Error(m_Name + DescriptorConfiguration.SelectConsumer(20972), e);
				}
			}
		}
        #endregion

        #region EventTouchRegion

        /// <summary>
        /// Cancels a navigation whose URL scheme starts with one configured prefix, compared
        /// case-insensitively, unless the instance was built with allowScheme. A null Url is let
        /// through.
        /// </summary>
        void OnNavigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e)
        {
            if (!m_AllowScheme && e.Url != null && e.Url.Scheme.StartsWith(DescriptorConfiguration.SelectConsumer(14664), StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Загрузить страницу.
        /// </summary>
        /// <param name="url"></param>
        public void Navigate(string url)
        {
            try
            {
                s_Log.Info(m_Name + DescriptorConfiguration.SelectConsumer(14676) + url + DescriptorConfiguration.SelectConsumer(2444));

                // Shows the label and hides the browser before loading. Only a completed document
                // with an accepted scheme reverses this in OnDocumentCompleted.
                m_LoadingLabel.Visibility = Visibility.Visible;
                m_FormsHost.Visibility = Visibility.Hidden;
                // Stops any load still in progress before the new request starts.
                m_Browser.Stop();
                // Proxy credentials are copied into the browser on each call, so a change to
                // ProxyUserName or ProxyPassword takes effect at the next Navigate.
                m_Browser.ProxyUserName = ProxyUserName;
                m_Browser.ProxyPassword = ProxyPassword;
                m_Browser.Navigate(url);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the caller sees no error from this
                // method.
                s_Log.Error(m_Name + DescriptorConfiguration.SelectConsumer(14720), ex);
            }
        }
        /// <summary>
        /// Пользователь прокси-сервера.
        /// </summary>
        string m_ProxyUserName = null;
        /// <summary>
        /// Only Navigate reads this value, when it copies it into the browser.
        /// </summary>
        public string ProxyUserName
        {
            get => m_ProxyUserName;
            set => m_ProxyUserName = value;
        }

        /// <summary>
        /// Пароль прокси-сервера.
        /// </summary>
        string m_ProxyPassword = null;
        public string ProxyPassword
        {
            get => m_ProxyPassword;
            set => m_ProxyPassword = value;
        }

        /// <summary>
        /// Событие прогресса загрузки страницы
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="e">События завершения загрузки страницы.</param>
        private void OnDocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // Without a document URL there is no scheme to check, so the completion is logged and
            // ignored.
            if (m_Browser == null || m_Browser.Document == null || m_Browser.Document.Url == null)
            {
                s_Log.Error(DescriptorConfiguration.SelectConsumer(14766));
                return;
            }

            // Checks the top-level Document.Url rather than e.Url. One configured scheme is always
            // accepted, and a second only with allowScheme. Any other scheme leaves the label
            // showing and raises nothing.
            if (m_Browser.Document.Url.Scheme == DescriptorConfiguration.SelectConsumer(14886) || m_AllowScheme && m_Browser.Document.Url.Scheme == DescriptorConfiguration.SelectConsumer(14664))
            {
                try
                {
                    m_LoadingLabel.Visibility = Visibility.Hidden;
                    m_FormsHost.Visibility = Visibility.Visible;
                    // Handlers run inside this try, so an exception from a handler is logged here.
                    // If one handler throws, the handlers after it in the list are skipped.
                    m_LoadCompleted?.Invoke(this, new WebBrowserLoadCompletedEventArgs(m_Browser.Document.Url, m_Browser.Document, m_Browser));
                }
                catch (Exception ex)
                {
                    s_Log.Error(m_Name + DescriptorConfiguration.SelectConsumer(14900), ex);
                }
            }
        }

		/// <summary>
		/// Событие ошибки навигации.
		/// </summary>
		/// <param name="sender">Отправитель.</param>
		/// <param name="e">Аргументы событияю.</param>
		void OnNavigateError(object sender, WebBrowserNavigateErrorEventArgs e)
        {
            // Cancelling keeps the browser from showing its own error page, and the fixed
            // DocumentText replaces what was loaded.
            e.Cancel = true;
            m_Browser.DocumentText = DescriptorConfiguration.SelectConsumer(14974);

            // The status code text goes into both the message built from the
            // m_Messages.GetLoginErrorFormat() template and the log line.
            string statusCode = e.StatusCode.ToString(DescriptorConfiguration.SelectConsumer(15000));
            // The message defaults to the login error template filled with the status code. The
            // cases below either replace it or raise their own event and return.
            string data = string.Format(m_Messages.GetLoginErrorFormat(), statusCode);
            string logText = m_Name + DescriptorConfiguration.SelectConsumer(15008);

            // Stays true only for status codes the switch does not list, and picks Error rather
            // than Warn level in the finally block.
            bool isError = true;
            try
            {
                // The cast to uint lets negative status codes match the hex labels; for instance a
                // StatusCode of -2146697211 becomes 0x800C0005.
                switch ((uint)e.StatusCode)
                {
                    // Raises Offline with the connection-failed text and returns from inside try.
                    // The finally block still writes the log line, but the Error event at the end
                    // is not raised.
                    case 0x800C0005:
                        isError = false;
                        logText = m_Name + DescriptorConfiguration.SelectConsumer(15066);
                        m_Failed?.Invoke(this, new WebBrowserFailedEventArgs(ConnectionModes.Offline, m_Messages.GetConnectionFailed()));
                        return;
                    // These two codes fall through past the switch and reach the Error-mode event
                    // with the connection-failed text, unlike the Offline case above.
                    case 0x800C0008:
                    case 0x800C000B:
                        isError = false;
                        logText = m_Name + DescriptorConfiguration.SelectConsumer(15118);
                        data = m_Messages.GetConnectionFailed();
                        break;
                    //Авторизация
                    case 401:
                    // Both codes raise Unauthorized with no message and return, so the template
                    // text built earlier is dropped; the log line shows which of the two arrived.
                    case 0x800C000E:
                        isError = false;
                        logText = m_Name + DescriptorConfiguration.SelectConsumer(15180) + (e.StatusCode == 401 ? DescriptorConfiguration.SelectConsumer(15202) : DescriptorConfiguration.SelectConsumer(15188)) + DescriptorConfiguration.SelectConsumer(15214);
                        m_Failed?.Invoke(this, new WebBrowserFailedEventArgs(ConnectionModes.Unauthorized, null));
                        return;
                    // Both codes report the page-not-found text in Error mode.
                    case 404:
                    case 0x80070005:
                        isError = false;
                        logText = m_Name + DescriptorConfiguration.SelectConsumer(15300);
                        data = m_Messages.GetPageNotFound();
                        break;
                    // For the cases that end in break, data is replaced by a message from
                    // m_Messages, and the Error event after the finally block sends it.
                    case 6:
                        // Status 6 sends the certificate error text down the same Error path.
                        isError = false;
                        logText = m_Name + DescriptorConfiguration.SelectConsumer(15336);
                        data = m_Messages.GetCertificateError();
                        break;
                }
            }
            finally
            {
                // Runs on both the returning and the falling-through paths, appending the status
                // code and URL to the log text the case chose.
                logText = logText + DescriptorConfiguration.SelectConsumer(9898) + statusCode + DescriptorConfiguration.SelectConsumer(15420) + e.Url + DescriptorConfiguration.SelectConsumer(11096);
                if (isError)
                {
                    s_Log.Error(logText);
                }
                else
                {
                    s_Log.Warn(logText);
                }
            }
            // Reached for unlisted codes and for the cases that break. Unlisted codes carry the
            // formatted login error text.
            m_Failed?.Invoke(this, new WebBrowserFailedEventArgs(ConnectionModes.Error, data));
        }
        #endregion

        #region Dispose members

        /// <summary>
        /// Освободить ресурсы.
        /// </summary>
        public virtual void Dispose()
        {
            // Repeated calls do nothing. The flag is set before cleanup, so cleanup that fails is
            // not tried again.
            if (m_Disposed)
            {
                return;
            }
            m_Disposed = true;
            try
            {
                // Unhooking first stops the handlers above from running while the browser is torn
                // down.
                m_Browser.DocumentCompleted -= OnDocumentCompleted;
                m_Browser.NavigateError -= OnNavigateError;
                m_Browser.Navigating -= OnNavigating;
                //Освобождаем управляемые ресурсы
                m_Browser.Dispose();
                // The browser is disposed before its host. An exception anywhere in this block
                // skips the later steps and is logged, and the closing info line is written either
                // way.
                m_FormsHost.Dispose();
            }
            catch (Exception ex)
            {
                s_Log.Error(DescriptorConfiguration.SelectConsumer(15448) + m_Name + DescriptorConfiguration.SelectConsumer(1042), ex);
            }
            s_Log.Info(m_Name + DescriptorConfiguration.SelectConsumer(15488));
        }
        #endregion

        /// <summary>
        /// Runs once before the type is first used and sets s_Log, which every instance method logs
        /// through.
        /// </summary>
        static WebBrowserHost()
        {
            ConfigConfiguration.ResetBroadcaster();
            s_Log = Logger.Get();
        }
    }
}
