namespace FiberizerShared
{
    public static class RelationTypeLocIds
    {
        // The string id (Languages.Strings, shown through Translate) that names how a related file stands to the file
        // shown: "IDS_Relation_<type>" seen from the right file, with "_Left" seen from the left one.
        public static string ToStringLocId(this RelationType type, bool isLeft)
        {
            return "IDS_Relation_" + type + (isLeft ? "_Left" : "");
        }
    }
}
