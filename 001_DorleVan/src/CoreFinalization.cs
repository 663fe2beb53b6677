/*
 * Declares the finalize dispositions, numbered 0 to 2 by order, and the finalize outcomes.
 */
namespace DorleVan;

public enum CoreFinalizeDisposition
{
    Settled,
    Terminal,
    Keep,
}

public enum CoreFinalizeOutcome
{
    Ordinary = 0,
    ChargeOutcomeUncertain = 1,
}
