/*
 * Row wrapper that lets a view raise or lower the quantity of one Copos entry through bound
 * commands, keeping Quantidade between 0 and 100.
 */
using MvvmCross.Commands;
using GardaRen.Core.Models;
using GardaRen.Core.Services;
using MvvmCross.ViewModels;

namespace GardaRen.Core.ViewModels
{
    public class CoposWrapper
    {
        private Pedido _pedido;
        private readonly CoposViewModel _parent;

        public Copos Copo { get; }

        public CoposWrapper(Copos item, Pedido pedido, CoposViewModel parent)
        {
            Copo = item;
            _pedido = pedido;
            _parent = parent;
        }

        public IMvxCommand SomaClick
        {
            get
            {
                // A new command is built each time the property is read, and its ProdutoWrapper
                // argument is passed along but ignored by the handler.
                return new MvxCommand<ProdutoWrapper>((obj) => DoSomaClick(obj));
            }
        }

        private void DoSomaClick(ProdutoWrapper obj)
        {
            // The bound is checked before incrementing, so 99 becomes 100 and 100 stays 100. The
            // change notice is raised either way, so the view re-reads the value.
            if (Copo.Quantidade < 100)
            {
                Copo.Quantidade += 1;
            }
            Copo.RaisePropertyChanged("Quantidade");
        }

        public IMvxCommand SubtraiClick
        {
            get
            {
                return new MvxCommand<ProdutoWrapper>((obj) => DoSubtraiClick(obj));
            }
        }

        private void DoSubtraiClick(ProdutoWrapper obj)
        {
            if (Copo.Quantidade > 0)
            {
                Copo.Quantidade -= 1;
            }
            Copo.RaisePropertyChanged("Quantidade");
        }
    }
}
