/*
 * Common base for the success and fail finish scenarios.
 */
using Melvezo;

namespace MT
{
    public abstract class StageFinishScenario : EntityBase
    {
    }
}
