// Namespaces that files of this library import but that hold no types of their own here.

namespace Common.Structures
{
}

namespace CosemAPI.Objects
{
}

namespace CosemAPI.ManufacturerSpecObjectModel
{
}
