/*
 * Lists the states the ribbon can be refreshed to, from no workbook to a disabled add-in.
 */
namespace oracle.adf.client.windows.excel.client
{
  internal enum RibbonState
  {
    NoWorkbook,
    NonIntegratedWorkbook,
    IgnoredWorkbook, // ALAI incompatible or DLS need to-be-repaired
    DesignTimeWorkbook,
    RunTimeWorkbook,
    TestTimeWorkbook,
    DisabledAddin,
  }
}
