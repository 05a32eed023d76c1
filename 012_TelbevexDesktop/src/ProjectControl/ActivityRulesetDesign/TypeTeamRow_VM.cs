using Telbevex.Base.Objects;
using Telbevex.WpfInterop;
using System.Windows.Input;

namespace Telbevex.Desktop.ProjectControl.ActivityRulesetDesign
{
    /// <summary>
    /// One row of the teams card: a team already standing on the type. The
    /// buttons are built here, one per row, so each closes over the team it
    /// stands on.
    /// </summary>
    public sealed class TypeTeamRow_VM
    {
        public TypeTeamRow_VM(Obj team, int number, bool isSignOff, int count, string removeTooltip, Teams_VM owner)
        {
            Team = team;
            Number = number;
            ShowNumber = isSignOff;
            // Move buttons show only for sign-off teams, and only when there is more than one to
            // order.
            ShowMove = isSignOff && count > 1;
            CanMoveUp = ShowMove && number > 1;
            // Number runs from 1 to count, so the first row cannot move up and the last cannot
            // move down.
            CanMoveDown = ShowMove && number < count;
            RemoveTooltip = removeTooltip;

            // Each command captures this row's team, so a click acts on that team even after the
            // list is rebuilt.
            RemoveCommand = new CommandHandler(() => owner.Remove(team), () => true);
            MoveUpCommand = new CommandHandler(() => owner.Move(team, -1), () => CanMoveUp);
            MoveDownCommand = new CommandHandler(() => owner.Move(team, 1), () => CanMoveDown);
        }

        public Obj Team { get; }
        public string Name => Team.D ?? string.Empty;

        public int Number { get; }
        public bool ShowNumber { get; }
        public bool ShowMove { get; }
        public bool CanMoveUp { get; }
        public bool CanMoveDown { get; }
        public string RemoveTooltip { get; }

        public ICommand RemoveCommand { get; }
        public ICommand MoveUpCommand { get; }
        public ICommand MoveDownCommand { get; }
    }
}
