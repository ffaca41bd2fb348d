/// <summary>
/// An item's grade is its info's grade raised by its QualityCount; a recipe ingredient asks for at
/// least its own grade.
/// </summary>
public static class RecipeIngredientHelper
{
    public static ItemGrade GetEffectiveGrade(UserItem item)
    {
        return (ItemGrade)((item.Info == null ? 0 : (int)item.Info.Grade) + item.QualityCount);
    }

    // Makes a display copy show the given grade.
    public static void ApplyDisplayGrade(UserItem item, ItemGrade grade)
    {
        int baseGrade = item.Info == null ? 0 : (int)item.Info.Grade;
        item.QualityCount = (byte)System.Math.Max(0, (int)grade - baseGrade);
    }

    public static UserItem CreateIngredientDisplayShadow(UserItem ingredient)
    {
        return ingredient?.Clone();
    }

    public static bool MeetsGradeRequirement(UserItem candidate, UserItem required)
    {
        return GetEffectiveGrade(candidate) >= GetEffectiveGrade(required);
    }
}
