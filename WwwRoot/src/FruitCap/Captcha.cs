using Microsoft.ML;
using Microsoft.ML.Data;


namespace FruitCap
{
}
