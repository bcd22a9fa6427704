using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Talnotix.Common.Log;
using Talnotix.Database;
using Talnotix.Drive.UI.Controls;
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
        private static readonly ILog ruleBridge;

        #region Events
        /// <summary>
        /// Событие завершения загрузки.
        /// </summary>
        public delegate void IssuerDecoratorModel(object sender, WebBrowserLoadCompletedEventArgs e);
        /// <summary>
        /// Handlers for the load-completed event, raised only from IncludeBridge.
        /// </summary>
        private IssuerDecoratorModel policyBridge;
        /// <summary>
        /// Adds a handler without a lock: Delegate.Combine builds a new list and CompareExchange
        /// publishes it only if no other thread changed the field since it was read; otherwise the
        /// loop retries with the fresh value.
        /// </summary>
        public void RunBridge(IssuerDecoratorModel spec)
        {
            IssuerDecoratorModel issuerDecoratorModel = this.policyBridge;
            IssuerDecoratorModel issuerDecoratorModel2;
            do
            {
                issuerDecoratorModel2 = issuerDecoratorModel;
                IssuerDecoratorModel value = (IssuerDecoratorModel)Delegate.Combine(issuerDecoratorModel2, spec);
                issuerDecoratorModel = Interlocked.CompareExchange<IssuerDecoratorModel>(ref this.policyBridge, value, issuerDecoratorModel2);
            }
            while (issuerDecoratorModel != issuerDecoratorModel2);
        }
        /// <summary>
        /// Removes a handler with the same compare-and-retry loop; removing a handler that was
        /// never added leaves the list unchanged.
        /// </summary>
        public void WriteBridge(IssuerDecoratorModel handler)
        {
            IssuerDecoratorModel issuerDecoratorModel = this.policyBridge;
            IssuerDecoratorModel issuerDecoratorModel2;
            do
            {
                issuerDecoratorModel2 = issuerDecoratorModel;
                IssuerDecoratorModel value = (IssuerDecoratorModel)Delegate.Remove(issuerDecoratorModel2, handler);
                issuerDecoratorModel = Interlocked.CompareExchange<IssuerDecoratorModel>(ref this.policyBridge, value, issuerDecoratorModel2);
            }
            while (issuerDecoratorModel != issuerDecoratorModel2);
        }


        /// <summary>
        /// Handlers for the load-failure event, raised only from PostBridge with a WebBrowserFailedEventArgs that
        /// carries the connection mode.
        /// </summary>
        public delegate void ReaderConsumer(object sender, WebBrowserFailedEventArgs e);
        /// <summary>
        /// Событие отмены загрузки страницы.
        /// </summary>
        private ReaderConsumer fieldBridge;
        /// <summary>
        /// Adds a failure handler; the retry loop keeps concurrent adds and removes from losing
        /// each other's changes.
        /// </summary>
        public void StartBridge(ReaderConsumer handler)
        {
            ReaderConsumer readerConsumer = this.fieldBridge;
            ReaderConsumer readerConsumer2;
            do
            {
                readerConsumer2 = readerConsumer;
                ReaderConsumer value = (ReaderConsumer)Delegate.Combine(readerConsumer2, handler);
                readerConsumer = Interlocked.CompareExchange<ReaderConsumer>(ref this.fieldBridge, value, readerConsumer2);
            }
            while (readerConsumer != readerConsumer2);
        }
        public void CreateBridge(ReaderConsumer handler)
        {
            ReaderConsumer readerConsumer = this.fieldBridge;
            ReaderConsumer readerConsumer2;
            do
            {
                readerConsumer2 = readerConsumer;
                ReaderConsumer value = (ReaderConsumer)Delegate.Remove(readerConsumer2, handler);
                readerConsumer = Interlocked.CompareExchange<ReaderConsumer>(ref this.fieldBridge, value, readerConsumer2);
            }
            while (readerConsumer != readerConsumer2);
        }
        #endregion

        #region Property
        /// <summary>
        /// Получить или установить js функции для работы со страницей.
        /// </summary>
        private IEmbeddedWebBrowserJsHandler _MappingBridge;
        public IEmbeddedWebBrowserJsHandler CalculateBridge()
		{
			return _MappingBridge;
        }
        /// <summary>
        /// Also hands the object to the browser as ObjectForScripting, so scripts in the page can
        /// call it; passing null detaches it.
        /// </summary>
        public void ConnectBridge(IEmbeddedWebBrowserJsHandler instance)
        {
            _MappingBridge = instance;
            _RegistryBridge.ObjectForScripting = _MappingBridge;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Set by Dispose so that a second call does nothing.
        /// </summary>
        bool m_ProccesorBridge = false;
        readonly WebBrowserMessages paramsBridge;
        readonly string m_DefinitionBridge;
        readonly bool m_InterpreterBridge;
        readonly System.Windows.Forms.Integration.WindowsFormsHost modelBridge;
        readonly WebBrowserEx _RegistryBridge;
        readonly Label m_CandidateBridge;
        #endregion

        #region Constructor

        /// <summary>
        /// Новый экземпляр <see cref="WebBrowserHost"/>
        /// </summary>
        /// <param name="instance">Контэйнер дочерних форм.</param>
        /// <param name="scrollBarsEnabled">Включить скроллинг.</param>
        /// <param name="name">Имя для журнала.</param>
        public WebBrowserHost(UIElementCollection instance, WebBrowserMessages attr, string rule, bool browserOption, bool scrollBarsEnabled, string name = "Embedded browser", bool allowScheme = false)
        {
            ConfigConfiguration.ResetBroadcaster();
            paramsBridge = attr;
            m_DefinitionBridge = name;
            m_InterpreterBridge = allowScheme;
            //Визарка обертка для контрола.
            m_CandidateBridge = new Label
            {
                Content = attr.SearchBridge(),
                FontSize = 16d,
                Foreground = SystemColors.MenuHighlightBrush,
                Margin = new Thickness(0d, 0d, 0d, 16d),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                Visibility = Visibility.Visible,
            };
            modelBridge = new System.Windows.Forms.Integration.WindowsFormsHost()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Visibility = Visibility.Hidden,
                Background = SystemColors.WindowBrush
            };
            _RegistryBridge = new WebBrowserEx(browserOption)
            {
                ScrollBarsEnabled = scrollBarsEnabled,
                Visible = true,
                IsWebBrowserContextMenuEnabled = false,
                WebBrowserShortcutsEnabled = true,
                ScriptErrorsSuppressed = false,
                AllowWebBrowserDrop = false,
                Dock = System.Windows.Forms.DockStyle.Fill,
            };
            // Handlers are attached before the host gets its child and before anything can
            // navigate, so no event is missed.
            _RegistryBridge.UserAgent = rule;
            _RegistryBridge.DocumentCompleted += IncludeBridge;
            _RegistryBridge.NavigateError += PostBridge;
            _RegistryBridge.Navigating += ViewBridge;
            modelBridge.Child = _RegistryBridge;

            Grid m_DicConsumer = new Grid() { Background = SystemColors.WindowBrush };
			m_DicConsumer.Children.Add(m_CandidateBridge);
			m_DicConsumer.Children.Add(modelBridge);

			// With a null collection the grid is never added, its Parent stays null and no resize
			// handler is attached; sizing is then left to the caller.
			if (instance != null)
			{
				instance.Add(m_DicConsumer);
			}

			DependencyObject parameterConsumer = m_DicConsumer.Parent;
			// Only a Panel parent is followed, since Panel exposes the Width and Height used by
			// PatchConsumer.
			if (parameterConsumer is Panel panelContainer)
			{
				panelContainer.SizeChanged += PatchConsumer;
			}

			ruleBridge.Info(m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(14600));

			// Sizes the grid to the panel and shrinks the browser host so the page's scroll bars
			// and a caption height fit inside the panel. For example, a 800 by 600 panel with a 17
			// pixel scroll bar and 23 pixel caption gives a host of 783 by 560.
			void PatchConsumer(object sender, SizeChangedEventArgs args)
			{
				// The panel may have no explicit Width or Height (NaN), so errors are logged
				// instead of escaping into the layout pass.
				try
				{
					m_DicConsumer.Width = panelContainer.Width;
					modelBridge.Width = m_DicConsumer.Width - SystemParameters.VerticalScrollBarWidth;
					m_DicConsumer.Height = panelContainer.Height;
					modelBridge.Height = m_DicConsumer.Height - SystemParameters.WindowCaptionHeight - SystemParameters.HorizontalScrollBarHeight;
				}
				catch (Exception e)
				{
					ruleBridge.Error(m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(20972), e);
				}
			}
		}
        #endregion

        #region EventTouchRegion

        /// <summary>
        /// Cancels navigation to the one blocked scheme unless allowScheme was passed to the
        /// constructor; the scheme match ignores case and uses StartsWith.
        /// </summary>
        void ViewBridge(object config, System.Windows.Forms.WebBrowserNavigatingEventArgs attr)
        {
            if (!m_InterpreterBridge && attr.Url != null && attr.Url.Scheme.StartsWith(DescriptorConfiguration.SelectConsumer(14664), StringComparison.OrdinalIgnoreCase))
            {
                attr.Cancel = true;
            }
        }

        /// <summary>
        /// Загрузить страницу.
        /// </summary>
        /// <param name="ident"></param>
        public void UpdateBridge(string ident)
        {
            try
            {
                ruleBridge.Info(m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(14676) + ident + DescriptorConfiguration.SelectConsumer(2444));

                m_CandidateBridge.Visibility = Visibility.Visible;
                modelBridge.Visibility = Visibility.Hidden;
                // Stops any load still in progress so its completion cannot reveal the host before
                // the new page arrives.
                _RegistryBridge.Stop();
                // Proxy credentials are copied on every call, so changes to ProxyUserName and
                // ProxyPassword take effect at the next load.
                _RegistryBridge.ProxyUserName = ProxyUserName;
                _RegistryBridge.ProxyPassword = ProxyPassword;
                _RegistryBridge.Navigate(ident);
            }
            catch (Exception replace)
            {
                ruleBridge.Error(m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(14720), replace);
            }
        }
        /// <summary>
        /// Пользователь прокси-сервера.
        /// </summary>
        string threadBridge = null;
        public string ProxyUserName
        {
            get => threadBridge;
            set => threadBridge = value;
        }

        /// <summary>
        /// Пароль прокси-сервера.
        /// </summary>
        string m_AnnotationBridge = null;
        public string ProxyPassword
        {
            get => m_AnnotationBridge;
            set => m_AnnotationBridge = value;
        }

        /// <summary>
        /// Событие прогресса загрузки страницы
        /// </summary>
        /// <param name="ident">Отправитель.</param>
        /// <param name="connection">События завершения загрузки страницы.</param>
        private void IncludeBridge(object ident, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs connection)
        {
            // Completion can fire with no document or URL; this is logged and neither the page nor
            // the event is shown.
            if (_RegistryBridge == null || _RegistryBridge.Document == null || _RegistryBridge.Document.Url == null)
            {
                ruleBridge.Error(DescriptorConfiguration.SelectConsumer(14766));
                return;
            }

            // Only completions of the accepted scheme, or of the blocked scheme when it is
            // allowed, reveal the browser and raise the event; other completions, such as frames
            // or error text, leave the label visible.
            if (_RegistryBridge.Document.Url.Scheme == DescriptorConfiguration.SelectConsumer(14886) || m_InterpreterBridge && _RegistryBridge.Document.Url.Scheme == DescriptorConfiguration.SelectConsumer(14664))
            {
                try
                {
                    m_CandidateBridge.Visibility = Visibility.Hidden;
                    modelBridge.Visibility = Visibility.Visible;
                    // Handler exceptions are caught and logged so they cannot escape the browser's
                    // completion callback.
                    policyBridge?.Invoke(this, new WebBrowserLoadCompletedEventArgs(_RegistryBridge.Document.Url, _RegistryBridge.Document, _RegistryBridge));
                }
                catch (Exception ex)
                {
                    ruleBridge.Error(m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(14900), ex);
                }
            }
        }

		/// <summary>
		/// Событие ошибки навигации.
		/// </summary>
		/// <param name="sender">Отправитель.</param>
		/// <param name="pol">Аргументы событияю.</param>
		void PostBridge(object sender, WebBrowserNavigateErrorEventArgs pol)
        {
            // The browser's own error page is cancelled and replaced with fixed text.
            pol.Cancel = true;
            _RegistryBridge.DocumentText = DescriptorConfiguration.SelectConsumer(14974);

            // The status code text goes into both the message built from the
            // paramsBridge.GetBridge() template and the log line.
            string m_StructBridge = pol.StatusCode.ToString(DescriptorConfiguration.SelectConsumer(15000));
            string data = string.Format(paramsBridge.GetBridge(), m_StructBridge);
            string blockBridge = m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(15008);

            // Codes the switch recognises are logged as warnings; any other code stays an error
            // and sends the generic template message.
            bool isError = true;
            try
            {
                switch ((uint)pol.StatusCode)
                {
                    case 0x800C0005:
                        isError = false;
                        blockBridge = m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(15066);
                        // This case raises the Offline event and returns; the finally block still
                        // writes the log line, but no Error event follows.
                        fieldBridge?.Invoke(this, new WebBrowserFailedEventArgs(ConnectionModes.Offline, paramsBridge.RegisterBridge()));
                        return;
                    case 0x800C0008:
                    case 0x800C000B:
                        isError = false;
                        blockBridge = m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(15118);
                        data = paramsBridge.RegisterBridge();
                        break;
                    //Авторизация
                    case 401:
                    // HTTP 401 and this code both count as an authorization failure: the
                    // Unauthorized event carries no message and the method returns before the
                    // Error event.
                    case 0x800C000E:
                        isError = false;
                        blockBridge = m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(15180) + (pol.StatusCode == 401 ? DescriptorConfiguration.SelectConsumer(15202) : DescriptorConfiguration.SelectConsumer(15188)) + DescriptorConfiguration.SelectConsumer(15214);
                        fieldBridge?.Invoke(this, new WebBrowserFailedEventArgs(ConnectionModes.Unauthorized, null));
                        return;
                    case 404:
                    case 0x80070005:
                        isError = false;
                        blockBridge = m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(15300);
                        data = paramsBridge.CallBridge();
                        break;
                    // For the cases that end in break, data is replaced by a message from
                    // paramsBridge, and the Error event after the finally block sends it.
                    case 6:
                        isError = false;
                        blockBridge = m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(15336);
                        data = paramsBridge.ReflectBridge();
                        break;
                }
            }
            finally
            {
                // Runs on every path, including the early returns, so every navigation error is
                // logged once with its code and URL.
                blockBridge = blockBridge + DescriptorConfiguration.SelectConsumer(9898) + m_StructBridge + DescriptorConfiguration.SelectConsumer(15420) + pol.Url + DescriptorConfiguration.SelectConsumer(11096);
                if (isError)
                {
                    ruleBridge.Error(blockBridge);
                }
                else
                {
                    ruleBridge.Warn(blockBridge);
                }
            }
            fieldBridge?.Invoke(this, new WebBrowserFailedEventArgs(ConnectionModes.Error, data));
        }
        #endregion

        #region Dispose members

        /// <summary>
        /// Освободить ресурсы.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_ProccesorBridge)
            {
                return;
            }
            m_ProccesorBridge = true;
            try
            {
                _RegistryBridge.DocumentCompleted -= IncludeBridge;
                _RegistryBridge.NavigateError -= PostBridge;
                _RegistryBridge.Navigating -= ViewBridge;
                //Освобождаем управляемые ресурсы
                _RegistryBridge.Dispose();
                modelBridge.Dispose();
            }
            catch (Exception _logout)
            {
                ruleBridge.Error(DescriptorConfiguration.SelectConsumer(15448) + m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(1042), _logout);
            }
            ruleBridge.Info(m_DefinitionBridge + DescriptorConfiguration.SelectConsumer(15488));
        }
        #endregion

        /// <summary>
        /// Runs before the first instance, so the logger exists by the time any constructor or
        /// handler uses it.
        /// </summary>
        static WebBrowserHost()
        {
            ConfigConfiguration.ResetBroadcaster();
            ruleBridge = Logger.Get();
        }
    }
}
