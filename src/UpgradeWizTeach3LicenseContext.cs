using System; using System.Collections.Generic; using System.Linq; using System.Text; namespace BravaTor.DTO { public class UpgradeWizTeach3LicenseContext { public string WT3Key, Email; } }
