/*
 * Represents one relative in an animal's family. It is either a known animal, whose role comes
 * from its sex and whether it is a child, or a placeholder with a given role that may be marked
 * missing.
 */
using LifeInCalradia_Housing.Models.Animals;

namespace LifeInCalradia_Housing.Models
{
    public class FamilyMember
    {
        public enum EnumMemberType
        {
            Mother,
            Father,
            Son,
            Daughter,
            Brother,
            Sister
        }
        public EnumMemberType MemberType;
        public AnimalSaveable? Animal;
        public bool IsMissing;
        /// <summary>
        /// A placeholder not marked missing counts as unknown; a placeholder marked missing is
        /// neither unknown nor known.
        /// </summary>
        public bool IsUnknow => Animal == null && !IsMissing;
        public FamilyMember(EnumMemberType memberType, bool isMissing)
        {
            MemberType = memberType;
            IsMissing = isMissing;
        }
        public FamilyMember(AnimalSaveable animalSaveable, bool isChild)
        {
            Animal = animalSaveable;
            if (isChild)
            {
                MemberType = animalSaveable.IsFemale ? EnumMemberType.Daughter : EnumMemberType.Son;
            }
            else
            {
                MemberType = animalSaveable.IsFemale ? EnumMemberType.Mother : EnumMemberType.Father;
            }
        }
    }
}
