/*
 * Builds an Autofac container of app-wide services when the Android process starts and exposes it
 * through a static property that other code resolves from. Services are registered as shared
 * singletons, while JsInterface and WebClient are built fresh per resolve with their properties
 * injected. Container stays null until OnCreate has run.
 */
using Android.App;
using Android.Runtime;
using Android.Util;
using Autofac;
using brabeRex.Android.Core.NanoApps;
using brabeRex.Android.Core.Services;
using brabeRex.Android.Core.ViewControls;
using brabeRex.Core.Interfaces;
using Java.Lang;

namespace brabeRex.Android
{
    [Application(Debuggable = false)]
    public class BraberexApplication : Application
    {
        public static IContainer Container { get; private set; }

        /// <summary>
        /// The Android runtime creates the application object through this handle-based
        /// constructor.
        /// </summary>
        public BraberexApplication(System.IntPtr handle, JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }
         
        public override void OnCreate()
        {
            base.OnCreate();
 
            var cb = new ContainerBuilder();
            cb.RegisterType<UserService>().As<IUserService>().SingleInstance();
            cb.RegisterType<UrlServiceDev>().As<IUrlService>().SingleInstance();
            cb.RegisterType<NetworkService>().As<INetworkService>().SingleInstance();
            cb.RegisterType<DeviceService>().As<IDeviceService>().SingleInstance();
            cb.RegisterType<ApplicationSettingsService>().As<IApplicationSettingsService>().SingleInstance();
            cb.RegisterType<SqLiteService>().As<IDbService>().SingleInstance();

            // Without SingleInstance, each resolve creates a new instance, and PropertiesAutowired
            // fills its settable properties from the registered services.
            cb.RegisterType<JsInterface>().PropertiesAutowired();
            cb.RegisterType<WebClient>().AsSelf().PropertiesAutowired();

            Container = cb.Build();
        }


        void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            // The throwable is passed as the third argument, so its stack trace is written to the
            // error log.
            Log.Error("!!!!!! Crash", "brabeRex", e.Exception);
        }


        public override void OnTerminate()
        {
            base.OnTerminate();
        }
    }
}
