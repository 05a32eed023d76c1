/*
 * Declares the input record for fetching an activity template by ruleset id.
 */
using Telbevex.Api.ActivityExchange.Session;
using Telbevex.Base.Objects;
using Telbevex.L4.Toolbox.Core;
using Telbevex.L4.Toolbox.Shims;

namespace Telbevex.L4.Toolbox.AE.Tools.Activities;

public sealed record GetActivityTemplateInput(int RulesetId);
