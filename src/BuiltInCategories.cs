/*
 * Holds a fixed set of category identifiers as Guids, one public static field per element kind,
 * built from string literals when the class is first used.
 */
using System;

namespace InterOpVALMEVIO
{
    /// <summary>
    /// 要转换的构件类别
    /// </summary>
    public class BuiltInCategories
    {
        /// <summary>
        /// These are static fields rather than const, so their values are set at run time and
        /// cannot serve as switch case labels.
        /// </summary>
        public static Guid BIC_FORM = new Guid("4225B170-D3FE-4DED-BD3C-2E9742449604");
        public static Guid BIC_WALL = new Guid("EB373179-CAB7-424F-8F4E-CDB7C945396B");
        public static Guid BIC_WINDOW = new Guid("2BE2E9F2-D0F3-4F5D-9B7A-CD2A66A173A6");
        /// <summary>
        /// Window and door each have a second Guid under a NEW_ name; the two values differ, so a
        /// Guid equality test against one never matches the other.
        /// </summary>
        public static Guid BIC_NEW_WINDOW = new Guid("1EC9B305-C4E3-4110-B1DE-45F26D4A05A0");
        public static Guid BIC_DOOR = new Guid("FFC94122-37E6-4E86-9E64-364B1B4A6168");
        public static Guid BIC_NEW_DOOR = new Guid("B40728B8-52F5-40F1-A3D1-BB7BCDEC9C81");
        public static Guid BIC_COLUMN = new Guid("822BCF31-D2AC-498A-80AA-A4A1B1DFAC1D");
        public static Guid BIC_BEAM = new Guid("95D114FB-7664-4BF5-AB07-3EA2A3E2E99B");
        /// <summary>
        /// Point and line family Guids are separate from the element categories above;
        /// ConvertConfig uses "BIC_POINT_FAMILY" as its fallback template category, but as text,
        /// not through this field.
        /// </summary>
        public static Guid BIC_POINT_FAMILY = new Guid("489A647B-2497-4335-AC90-284288C52B82");
        public static Guid BIC_LINE_FAMILY = new Guid("78F43BB9-F063-456B-A29C-3F6083FA1412");
        public static Guid BIC_FLOOR = new Guid("42AA3912-3F7D-4251-8983-14DDD384BC35");
        public static Guid BIC_ROOF = new Guid("0CA907A2-B9C3-4B59-A63C-AB4AE1B761A8");
        public static Guid BIC_STAIR = new Guid("28A6B118-3FC1-4332-B834-F469829D2CC0");
        public static Guid BIC_RAILING = new Guid("E397B684-77C7-4758-BE90-29AFA833C9E4");
        public static Guid BIC_AIR_PIPE_FITTINGS = new Guid("9F5191C9-4708-4FCC-A38B-88B200A60D6E");
        public static Guid BIC_PROFILE = new Guid("33D6FA6C-73CE-4EB0-97FC-39C242767E99");
        public static Guid BIC_IMPORTED_CAD_OBJECT = new Guid("CBCEA826-36F2-4254-9909-DDA96FFC6D03");
        // 结构构件一类（0x10010）
        public static Guid BICU_STRUCTURE_FOUNDATION = new Guid("95557DFD-D5DC-42CE-97C9-C805F323056F");
        // 结构构件和建筑构件新增子类
        public static Guid BICU_STRUCTURE_STRIP_FOUNDATION = new Guid("44B425C7-7A16-4548-9F74-58A2AF45E3BB");
        /// <summary>
        /// Independent foundation, pile cap, cushion and sump pit follow the strip foundation as
        /// further BICU_ subcategory values under the same heading.
        /// </summary>
        public static Guid BICU_CONCRETE_INDEPENDENT_FOUNDATION = new Guid("01044353-D616-45E0-AB36-43FC9882A74A");
        public static Guid BICU_CONCRETE_PILE_FOUNDATION_CAP = new Guid("1311F60A-E477-4EA1-8181-5F06B6BC6000");
        public static Guid BICU_CUSHION = new Guid("EBF58C05-E0A3-4F56-824A-81CB9445C0EC");
        public static Guid BICU_SUMP_PIT = new Guid("CECD7489-6B5B-4BFE-84F6-0575C049FE35");
        // 结构构件一类（0x80）
        public static Guid BICU_STRUCTURE_FLOOR = new Guid("9984E04F-EB43-4D92-95D4-5FEB49E7A38F");
        /// <summary>
        /// Wall holes and plate holes have their own Guids, distinct from the wall and floor values
        /// listed with them.
        /// </summary>
        public static Guid BICU_STRUCTURE_WALL = new Guid("E0103B45-353A-4803-A053-9195A441CF39");
        public static Guid BICU_STRUCTURE_WALL_HOLE = new Guid("4AF96EFB-015E-4726-A19E-4ACF259FF534");
        public static Guid BICU_STRUCTURE_PLATE_HOLE = new Guid("F2C9E433-E011-4C25-B612-68F33D75B3E3");
        public static Guid BICU_STRUCTURE_BEAM = new Guid("5E7D450E-F465-48B4-998E-8F127FF24155");
        public static Guid BICU_STRUCTURE_COLUMN = new Guid("1D785B49-099C-4D8F-AD6B-F532938BA0E1");
        public static Guid BICU_CORNICE = new Guid("E566B82D-790B-4FC1-A881-0ECBB67397CC");
        /// <summary>
        /// BICU_NEW_ROOF is a separate value from BIC_ROOF, just as BICU_STRUCTURE_BEAM and
        /// BICU_BASIC_BEAM are separate from BIC_BEAM.
        /// </summary>
        public static Guid BICU_NEW_ROOF = new Guid("251A28A2-0736-4F0E-A191-E6CA65687C19");
        public static Guid BICU_BASIC_BEAM = new Guid("044042E1-5B53-491B-A0B0-CE99576FC5FD");
    };
}
