/*
 * Holds the string identifiers of CAD formats and their variants, which other code compares
 * against the CadId of services and the Id of CAD list entries. The values are compared as strings
 * with exact equality, so an id matches only when it has exactly the same characters, with no
 * numeric conversion. The Sa and Cf variants have values of their own and never equal their base
 * id. Which ids an operation accepts is settled by the switch and if tests in the code that uses
 * these constants.
 */
namespace SettingUtilImpl.Model.Asfalis
{
    public static class CadId
    {
        public const string Enf = "100";
        public const string Acis = "102";
        public const string Ideas = "103";
        public const string Parasolid = "105";
        public const string CatiaV4 = "106";
        public const string CreoElementsDirect = "112";
        public const string Nx = "114";
        public const string CatiaV5 = "117";
        public const string Creo = "104";
        public const string SolidWorks = "109";
        public const string CadMeister = "121";
        public const string Xvl = "130";
        public const string SolidWorksSa = "131";
        public const string Html = "132";
        public const string Mdt = "141";
        public const string Inventor = "142";
        public const string Xcad = "145";
        public const string Icad = "149";
        public const string Nastran = "151";
        public const string Poc = "154";
        public const string Qif = "161";
        public const string Xml3d = "163";
        public const string SolidEdge = "164";
        public const string Cfio = "167";
        public const string XpdmXml = "169";
        public const string CatiaV5Sa = "170";
        public const string CreoSa = "171";
        public const string NxSa = "172";
        public const string StepBom = "175";
        public const string Pdf3D = "176";
        public const string Vps = "177";
        public const string CatiaV6_Caa = "179";
        public const string Obj = "180";
        public const string Stl = "181";
        public const string Vrml = "182";
        public const string Jt = "184";
        public const string CreoView = "189";
        public const string Plmxml = "194";
        public const string CatiaV6_Xcad = "195";
        public const string Step = "198";
        public const string Iges = "199";
        public const string CatiaV5Cf = "317";
        public const string NxCf = "314";
        public const string CreoCf = "304";
        public const string SolidWorksCf = "309";
        public const string InventorCf = "342";
        public const string DwgCf = "326";

        /// <summary>
        /// Only CadMeister counts; every other value, null included, yields false.
        /// </summary>
        public static bool IsHealingOnly(string cadId)
        {
            return cadId == CadMeister;
        }
    }
}
