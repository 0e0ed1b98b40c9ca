/*
 * Brings an older database schema forward by running SQL commands stored in an XML resource. The
 * constructor loads and parses that XML once. UpgradeIfNeeded compares the current version with a
 * fixed minimum and, if it is below, runs the commands for each newer version in order, stopping
 * at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Quavinia.Framework.Common.Errors;
using System.Xml.Linq;
using System.Resources;
using System.Xml.XPath;
using Quavinia.Common.Diagnostics;
using Quavinia.Common.Logic.Entity.Tables;
using Quavinia.Common.Logic.Exceptions;

namespace Quavinia.Common.Logic.Manager.Upgrade
{
  public class DatabaseUpgradeManager : BaseManager
  {

    #region Private Fields

    private Version _currentDatabaseVersion;
    private XDocument _databaseUpgrade;
    private Version minimumDatabaseVersion = new Version(1, 4);
    #endregion

    #region Public Methods

    public DatabaseUpgradeManager(Version currentDatabaseVersion)
    {
      _currentDatabaseVersion = currentDatabaseVersion;

      // Reads the DatabaseUpgrade string from the entry assembly's resources, so a missing
      // resource or malformed XML fails here in the constructor.
      ResourceManager resource = new ResourceManager("Quavinia._3DCT.Client.Resources.Resource", Assembly.GetEntryAssembly());

      string databaseUpgradeXml = (string)resource.GetObject("DatabaseUpgrade");
      XDocument databaseUpgradeDocument = XDocument.Parse(databaseUpgradeXml);

      _databaseUpgrade = databaseUpgradeDocument;
    }

    private bool IsUpgradeNeeded()
    {
      // At version 1.4 or later the upgrade is skipped entirely, even if the XML lists versions
      // above 1.4.
      bool upgradeNeeded = minimumDatabaseVersion > _currentDatabaseVersion;

      return upgradeNeeded;
    }

    public Result UpgradeIfNeeded()
    {
      Result result = new Result(true);

      if (IsUpgradeNeeded())
      {
        Log.Write("Upgrading database...");

        string databaseNode = IsAccess ? "Access" : "SqlServer";

        // Keeps each Version element whose first attribute parses as a version above the current
        // one, then reverses document order. Example: current 1.2 with elements 1.5, 1.4, 1.3, 1.1
        // runs 1.3, then 1.4, then 1.5.
        List<XElement> versionElements = _databaseUpgrade.Descendants("DatabaseUpgrade")
                                                         .Descendants("Version")
                                                         .Where(versionElement => new Version(versionElement.FirstAttribute.Value) > _currentDatabaseVersion)
                                                         .Reverse()
                                                         .ToList();

        // Within each version, in that order, takes every descendant named Both or named after the
        // current database engine; the element's text is the SQL command.
        List<XElement> elements = versionElements.Descendants()
                                                 .Where(element => element.Name.LocalName.Equals("Both") || element.Name.LocalName.Equals(databaseNode))
                                                 .ToList();

        foreach (XElement element in elements)
        {
          string command = element.Value;

          Result commandResult = Update(command);

          // The failing command's exception is stored on the result, and no later command runs.
          if (!commandResult.IsSuccessful)
          {
            result.Exception = commandResult.Exception;
            break;
          }
        }

        Log.Write("Upgrading database {0}.".ToFormat(result.IsSuccessful ? "successfully finished" : "failed"));
      }

      return result;
    }
    #endregion
  }
}
