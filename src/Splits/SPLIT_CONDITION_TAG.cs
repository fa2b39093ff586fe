
/*
 * Four split condition kinds, running from SIZE at zero to POSITION at three.
 */
namespace PMod.Splits
{
public enum SPLIT_CONDITION_TAG
{
    SIZE, OBJECT_TYPE, OBJECT_INDEX, POSITION,
}
}
