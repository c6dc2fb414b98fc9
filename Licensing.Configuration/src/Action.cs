/*
 * A two-value enum: Allow is pinned at zero, and Block takes one.
 */
using System;

namespace Licensing.Configuration
{
    enum Action
    {
        Allow=0,
        Block
    }
}
