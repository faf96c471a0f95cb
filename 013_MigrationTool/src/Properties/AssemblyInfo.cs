// The log (read back by LogFileService) is set up from the log4net section of App.config.
[assembly: log4net.Config.XmlConfigurator]
