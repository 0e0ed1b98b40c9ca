// log4net reads its settings from the <log4net> section of the service's config file.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
