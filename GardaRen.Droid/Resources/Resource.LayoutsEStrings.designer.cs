#pragma warning disable 1591

namespace GardaRen.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f040000
			public const int abc_action_bar_title_item = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int abc_action_bar_up_container = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int abc_action_menu_item_layout = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int abc_action_menu_layout = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int abc_action_mode_bar = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int abc_action_mode_close_item_material = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int abc_activity_chooser_view = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int abc_activity_chooser_view_list_item = 2130968583;
			
			// aapt resource value: 0x7f040008
			public const int abc_alert_dialog_button_bar_material = 2130968584;
			
			// aapt resource value: 0x7f040009
			public const int abc_alert_dialog_material = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public const int abc_alert_dialog_title_material = 2130968586;
			
			// aapt resource value: 0x7f04000b
			public const int abc_dialog_title_material = 2130968587;
			
			// aapt resource value: 0x7f04000c
			public const int abc_expanded_menu_layout = 2130968588;
			
			// aapt resource value: 0x7f04000d
			public const int abc_list_menu_item_checkbox = 2130968589;
			
			// aapt resource value: 0x7f04000e
			public const int abc_list_menu_item_icon = 2130968590;
			
			// aapt resource value: 0x7f04000f
			public const int abc_list_menu_item_layout = 2130968591;
			
			// aapt resource value: 0x7f040010
			public const int abc_list_menu_item_radio = 2130968592;
			
			// aapt resource value: 0x7f040011
			public const int abc_popup_menu_header_item_layout = 2130968593;
			
			// aapt resource value: 0x7f040012
			public const int abc_popup_menu_item_layout = 2130968594;
			
			// aapt resource value: 0x7f040013
			public const int abc_screen_content_include = 2130968595;
			
			// aapt resource value: 0x7f040014
			public const int abc_screen_simple = 2130968596;
			
			// aapt resource value: 0x7f040015
			public const int abc_screen_simple_overlay_action_mode = 2130968597;
			
			// aapt resource value: 0x7f040016
			public const int abc_screen_toolbar = 2130968598;
			
			// aapt resource value: 0x7f040017
			public const int abc_search_dropdown_item_icons_2line = 2130968599;
			
			// aapt resource value: 0x7f040018
			public const int abc_search_view = 2130968600;
			
			// aapt resource value: 0x7f040019
			public const int abc_select_dialog_material = 2130968601;
			
			// aapt resource value: 0x7f04001a
			public const int activity_login = 2130968602;
			
			// aapt resource value: 0x7f04001b
			public const int activity_main = 2130968603;
			
			// aapt resource value: 0x7f04001c
			public const int activity_settings = 2130968604;
			
			// aapt resource value: 0x7f04001d
			public const int design_bottom_navigation_item = 2130968605;
			
			// aapt resource value: 0x7f04001e
			public const int design_bottom_sheet_dialog = 2130968606;
			
			// aapt resource value: 0x7f04001f
			public const int design_layout_snackbar = 2130968607;
			
			// aapt resource value: 0x7f040020
			public const int design_layout_snackbar_include = 2130968608;
			
			// aapt resource value: 0x7f040021
			public const int design_layout_tab_icon = 2130968609;
			
			// aapt resource value: 0x7f040022
			public const int design_layout_tab_text = 2130968610;
			
			// aapt resource value: 0x7f040023
			public const int design_menu_item_action_area = 2130968611;
			
			// aapt resource value: 0x7f040024
			public const int design_navigation_item = 2130968612;
			
			// aapt resource value: 0x7f040025
			public const int design_navigation_item_header = 2130968613;
			
			// aapt resource value: 0x7f040026
			public const int design_navigation_item_separator = 2130968614;
			
			// aapt resource value: 0x7f040027
			public const int design_navigation_item_subheader = 2130968615;
			
			// aapt resource value: 0x7f040028
			public const int design_navigation_menu = 2130968616;
			
			// aapt resource value: 0x7f040029
			public const int design_navigation_menu_item = 2130968617;
			
			// aapt resource value: 0x7f04002a
			public const int design_text_input_password_icon = 2130968618;
			
			// aapt resource value: 0x7f04002b
			public const int fragment_acompanhamentos = 2130968619;
			
			// aapt resource value: 0x7f04002c
			public const int fragment_adicionar_detalhes_ordem_servico = 2130968620;
			
			// aapt resource value: 0x7f04002d
			public const int fragment_contagem_estoque_bar_items = 2130968621;
			
			// aapt resource value: 0x7f04002e
			public const int fragment_contas_abertas = 2130968622;
			
			// aapt resource value: 0x7f04002f
			public const int fragment_copos = 2130968623;
			
			// aapt resource value: 0x7f040030
			public const int fragment_deletar_pedido_pos = 2130968624;
			
			// aapt resource value: 0x7f040031
			public const int fragment_email = 2130968625;
			
			// aapt resource value: 0x7f040032
			public const int fragment_estorno = 2130968626;
			
			// aapt resource value: 0x7f040033
			public const int fragment_funcionario = 2130968627;
			
			// aapt resource value: 0x7f040034
			public const int fragment_home = 2130968628;
			
			// aapt resource value: 0x7f040035
			public const int fragment_imagem = 2130968629;
			
			// aapt resource value: 0x7f040036
			public const int fragment_imagens_ordem_servico = 2130968630;
			
			// aapt resource value: 0x7f040037
			public const int fragment_info = 2130968631;
			
			// aapt resource value: 0x7f040038
			public const int fragment_inutilizar_faixa = 2130968632;
			
			// aapt resource value: 0x7f040039
			public const int fragment_itens_detalhes_ordem_servico = 2130968633;
			
			// aapt resource value: 0x7f04003a
			public const int fragment_itens_ordem_servico = 2130968634;
			
			// aapt resource value: 0x7f04003b
			public const int fragment_itens_pedido = 2130968635;
			
			// aapt resource value: 0x7f04003c
			public const int fragment_itens_pedido_interno = 2130968636;
			
			// aapt resource value: 0x7f04003d
			public const int fragment_itens_pedido_nfe = 2130968637;
			
			// aapt resource value: 0x7f04003e
			public const int fragment_itens_pedido_pdv = 2130968638;
			
			// aapt resource value: 0x7f04003f
			public const int fragment_leitor_barras = 2130968639;
			
			// aapt resource value: 0x7f040040
			public const int fragment_lista_ambiente = 2130968640;
			
			// aapt resource value: 0x7f040041
			public const int fragment_lista_cidade = 2130968641;
			
			// aapt resource value: 0x7f040042
			public const int fragment_lista_comissao = 2130968642;
			
			// aapt resource value: 0x7f040043
			public const int fragment_lista_condicao = 2130968643;
			
			// aapt resource value: 0x7f040044
			public const int fragment_lista_contagem_estoque = 2130968644;
			
			// aapt resource value: 0x7f040045
			public const int fragment_lista_forma_pagamento = 2130968645;
			
			// aapt resource value: 0x7f040046
			public const int fragment_lista_funcionario = 2130968646;
			
			// aapt resource value: 0x7f040047
			public const int fragment_lista_grupo_pessoa = 2130968647;
			
			// aapt resource value: 0x7f040048
			public const int fragment_lista_grupo_produto = 2130968648;
			
			// aapt resource value: 0x7f040049
			public const int fragment_lista_inscricao_estadual = 2130968649;
			
			// aapt resource value: 0x7f04004a
			public const int fragment_lista_mov_contas = 2130968650;
			
			// aapt resource value: 0x7f04004b
			public const int fragment_lista_ordem_servico = 2130968651;
			
			// aapt resource value: 0x7f04004c
			public const int fragment_lista_pedidos = 2130968652;
			
			// aapt resource value: 0x7f04004d
			public const int fragment_lista_pedidos_interno = 2130968653;
			
			// aapt resource value: 0x7f04004e
			public const int fragment_lista_pedidos_nfe = 2130968654;
			
			// aapt resource value: 0x7f04004f
			public const int fragment_lista_pedidos_pdv = 2130968655;
			
			// aapt resource value: 0x7f040050
			public const int fragment_lista_pessoas = 2130968656;
			
			// aapt resource value: 0x7f040051
			public const int fragment_lista_pessoas_bar_items = 2130968657;
			
			// aapt resource value: 0x7f040052
			public const int fragment_lista_pos = 2130968658;
			
			// aapt resource value: 0x7f040053
			public const int fragment_lista_pos_config = 2130968659;
			
			// aapt resource value: 0x7f040054
			public const int fragment_lista_produtos = 2130968660;
			
			// aapt resource value: 0x7f040055
			public const int fragment_lista_produtos_adicao = 2130968661;
			
			// aapt resource value: 0x7f040056
			public const int fragment_lista_produtos_adicao_bar_items = 2130968662;
			
			// aapt resource value: 0x7f040057
			public const int fragment_lista_produtos_adicao_ordem_servico_bar_items = 2130968663;
			
			// aapt resource value: 0x7f040058
			public const int fragment_lista_produtos_adicao_pedido_interno = 2130968664;
			
			// aapt resource value: 0x7f040059
			public const int fragment_lista_produtos_adicao_pedido_interno_bar_items = 2130968665;
			
			// aapt resource value: 0x7f04005a
			public const int fragment_lista_produtos_bar_items = 2130968666;
			
			// aapt resource value: 0x7f04005b
			public const int fragment_lista_situacao_ordem_servico = 2130968667;
			
			// aapt resource value: 0x7f04005c
			public const int fragment_lista_sub_grupo_produto = 2130968668;
			
			// aapt resource value: 0x7f04005d
			public const int fragment_lista_tabela_preco = 2130968669;
			
			// aapt resource value: 0x7f04005e
			public const int fragment_lista_tabela_preco_produto = 2130968670;
			
			// aapt resource value: 0x7f04005f
			public const int fragment_lista_tipo_movimento = 2130968671;
			
			// aapt resource value: 0x7f040060
			public const int fragment_lista_veiculos = 2130968672;
			
			// aapt resource value: 0x7f040061
			public const int fragment_lista_veiculos_pessoa = 2130968673;
			
			// aapt resource value: 0x7f040062
			public const int fragment_lista_visitas = 2130968674;
			
			// aapt resource value: 0x7f040063
			public const int fragment_navigation = 2130968675;
			
			// aapt resource value: 0x7f040064
			public const int fragment_navigation_header = 2130968676;
			
			// aapt resource value: 0x7f040065
			public const int fragment_ordem_servico = 2130968677;
			
			// aapt resource value: 0x7f040066
			public const int fragment_ordem_servico_bar_items = 2130968678;
			
			// aapt resource value: 0x7f040067
			public const int fragment_ordem_servico_viewpager = 2130968679;
			
			// aapt resource value: 0x7f040068
			public const int fragment_pagamento_pos = 2130968680;
			
			// aapt resource value: 0x7f040069
			public const int fragment_pedido = 2130968681;
			
			// aapt resource value: 0x7f04006a
			public const int fragment_pedido_bar_items = 2130968682;
			
			// aapt resource value: 0x7f04006b
			public const int fragment_pedido_interno = 2130968683;
			
			// aapt resource value: 0x7f04006c
			public const int fragment_pedido_interno_bar_items = 2130968684;
			
			// aapt resource value: 0x7f04006d
			public const int fragment_pedido_interno_list_bar_items = 2130968685;
			
			// aapt resource value: 0x7f04006e
			public const int fragment_pedido_interno_tabs = 2130968686;
			
			// aapt resource value: 0x7f04006f
			public const int fragment_pedido_interno_viewpager = 2130968687;
			
			// aapt resource value: 0x7f040070
			public const int fragment_pedido_nfe = 2130968688;
			
			// aapt resource value: 0x7f040071
			public const int fragment_pedido_nfe_viewpager = 2130968689;
			
			// aapt resource value: 0x7f040072
			public const int fragment_pedido_pdv = 2130968690;
			
			// aapt resource value: 0x7f040073
			public const int fragment_pedido_pdv_viewpager = 2130968691;
			
			// aapt resource value: 0x7f040074
			public const int fragment_pedido_tabs = 2130968692;
			
			// aapt resource value: 0x7f040075
			public const int fragment_pedido_viewpager = 2130968693;
			
			// aapt resource value: 0x7f040076
			public const int fragment_pessoa = 2130968694;
			
			// aapt resource value: 0x7f040077
			public const int fragment_pessoa_bar_items = 2130968695;
			
			// aapt resource value: 0x7f040078
			public const int fragment_pos_config = 2130968696;
			
			// aapt resource value: 0x7f040079
			public const int fragment_pos_controle_bar_items = 2130968697;
			
			// aapt resource value: 0x7f04007a
			public const int fragment_produto_sugerido = 2130968698;
			
			// aapt resource value: 0x7f04007b
			public const int fragment_ref_pedido_nfe = 2130968699;
			
			// aapt resource value: 0x7f04007c
			public const int fragment_relatorio_produtos_pedido = 2130968700;
			
			// aapt resource value: 0x7f04007d
			public const int fragment_relatorio_produtos_pedido_bar_items = 2130968701;
			
			// aapt resource value: 0x7f04007e
			public const int fragment_settings = 2130968702;
			
			// aapt resource value: 0x7f04007f
			public const int fragment_settings_pos = 2130968703;
			
			// aapt resource value: 0x7f040080
			public const int fragment_titles = 2130968704;
			
			// aapt resource value: 0x7f040081
			public const int fragment_ultimas_vendas = 2130968705;
			
			// aapt resource value: 0x7f040082
			public const int fragment_ultimo_pedido = 2130968706;
			
			// aapt resource value: 0x7f040083
			public const int fragment_veiculo = 2130968707;
			
			// aapt resource value: 0x7f040084
			public const int fragment_veiculo_bar_items = 2130968708;
			
			// aapt resource value: 0x7f040085
			public const int fragment_visita = 2130968709;
			
			// aapt resource value: 0x7f040086
			public const int fragment_visita_bar_items = 2130968710;
			
			// aapt resource value: 0x7f040087
			public const int fragment_visita_obs = 2130968711;
			
			// aapt resource value: 0x7f040088
			public const int fragment_volume = 2130968712;
			
			// aapt resource value: 0x7f040089
			public const int fragment_volume_pedido_nfe = 2130968713;
			
			// aapt resource value: 0x7f04008a
			public const int item_combo_cidade = 2130968714;
			
			// aapt resource value: 0x7f04008b
			public const int item_combo_condicao = 2130968715;
			
			// aapt resource value: 0x7f04008c
			public const int item_edit_text = 2130968716;
			
			// aapt resource value: 0x7f04008d
			public const int item_radio = 2130968717;
			
			// aapt resource value: 0x7f04008e
			public const int item_radio_white = 2130968718;
			
			// aapt resource value: 0x7f04008f
			public const int list_acompanhamentos = 2130968719;
			
			// aapt resource value: 0x7f040090
			public const int list_ambiente = 2130968720;
			
			// aapt resource value: 0x7f040091
			public const int list_categoria_empresa = 2130968721;
			
			// aapt resource value: 0x7f040092
			public const int list_categoria_empresa_dropdown = 2130968722;
			
			// aapt resource value: 0x7f040093
			public const int list_cidade = 2130968723;
			
			// aapt resource value: 0x7f040094
			public const int list_comissao = 2130968724;
			
			// aapt resource value: 0x7f040095
			public const int list_condicao = 2130968725;
			
			// aapt resource value: 0x7f040096
			public const int list_forma_pagto = 2130968726;
			
			// aapt resource value: 0x7f040097
			public const int list_funcionario = 2130968727;
			
			// aapt resource value: 0x7f040098
			public const int list_grupo_pessoa = 2130968728;
			
			// aapt resource value: 0x7f040099
			public const int list_grupo_produto = 2130968729;
			
			// aapt resource value: 0x7f04009a
			public const int list_inscricao = 2130968730;
			
			// aapt resource value: 0x7f04009b
			public const int list_item_acompanhamentos = 2130968731;
			
			// aapt resource value: 0x7f04009c
			public const int list_item_acompanhamentos_pedido = 2130968732;
			
			// aapt resource value: 0x7f04009d
			public const int list_item_contagem_estoque = 2130968733;
			
			// aapt resource value: 0x7f04009e
			public const int list_item_copos = 2130968734;
			
			// aapt resource value: 0x7f04009f
			public const int list_item_detalhe_ordem_servico = 2130968735;
			
			// aapt resource value: 0x7f0400a0
			public const int list_item_documento_referenciado = 2130968736;
			
			// aapt resource value: 0x7f0400a1
			public const int list_item_imagem_ordem_servico = 2130968737;
			
			// aapt resource value: 0x7f0400a2
			public const int list_item_modos_preparo = 2130968738;
			
			// aapt resource value: 0x7f0400a3
			public const int list_item_ordem_servico = 2130968739;
			
			// aapt resource value: 0x7f0400a4
			public const int list_item_pedido = 2130968740;
			
			// aapt resource value: 0x7f0400a5
			public const int list_item_pedido_interno = 2130968741;
			
			// aapt resource value: 0x7f0400a6
			public const int list_item_produto_sugerido = 2130968742;
			
			// aapt resource value: 0x7f0400a7
			public const int list_item_ultimo_pedido = 2130968743;
			
			// aapt resource value: 0x7f0400a8
			public const int list_item_volume = 2130968744;
			
			// aapt resource value: 0x7f0400a9
			public const int list_itens_spinner = 2130968745;
			
			// aapt resource value: 0x7f0400aa
			public const int list_itens_spinner_black = 2130968746;
			
			// aapt resource value: 0x7f0400ab
			public const int list_itens_spinner_dropdown = 2130968747;
			
			// aapt resource value: 0x7f0400ac
			public const int list_modalidade = 2130968748;
			
			// aapt resource value: 0x7f0400ad
			public const int list_modalidade_dropdown = 2130968749;
			
			// aapt resource value: 0x7f0400ae
			public const int list_mov_contas = 2130968750;
			
			// aapt resource value: 0x7f0400af
			public const int list_ordem_servico = 2130968751;
			
			// aapt resource value: 0x7f0400b0
			public const int list_pedido = 2130968752;
			
			// aapt resource value: 0x7f0400b1
			public const int list_pedido_interno = 2130968753;
			
			// aapt resource value: 0x7f0400b2
			public const int list_pedido_pdv = 2130968754;
			
			// aapt resource value: 0x7f0400b3
			public const int list_pessoa = 2130968755;
			
			// aapt resource value: 0x7f0400b4
			public const int list_pos = 2130968756;
			
			// aapt resource value: 0x7f0400b5
			public const int list_pos_config = 2130968757;
			
			// aapt resource value: 0x7f0400b6
			public const int list_produto_adicao = 2130968758;
			
			// aapt resource value: 0x7f0400b7
			public const int list_produto_adicao_catalogo = 2130968759;
			
			// aapt resource value: 0x7f0400b8
			public const int list_produto_adicao_pedido_interno = 2130968760;
			
			// aapt resource value: 0x7f0400b9
			public const int list_produto_adicao_pedido_interno_catalogo = 2130968761;
			
			// aapt resource value: 0x7f0400ba
			public const int list_produto_adicao_pedido_interno_sem_imagem = 2130968762;
			
			// aapt resource value: 0x7f0400bb
			public const int list_produto_adicao_sem_imagem = 2130968763;
			
			// aapt resource value: 0x7f0400bc
			public const int list_produto_detalhes = 2130968764;
			
			// aapt resource value: 0x7f0400bd
			public const int list_produto_detalhes_catalogo = 2130968765;
			
			// aapt resource value: 0x7f0400be
			public const int list_produto_detalhes_sem_imagem = 2130968766;
			
			// aapt resource value: 0x7f0400bf
			public const int list_produtos_pedido_header = 2130968767;
			
			// aapt resource value: 0x7f0400c0
			public const int list_produtos_pedido_linha = 2130968768;
			
			// aapt resource value: 0x7f0400c1
			public const int list_produtos_pedido_produto_linha = 2130968769;
			
			// aapt resource value: 0x7f0400c2
			public const int list_produtos_pedido_produto_linha_resumido = 2130968770;
			
			// aapt resource value: 0x7f0400c3
			public const int list_produtos_pedido_produto_linha_resumido_header = 2130968771;
			
			// aapt resource value: 0x7f0400c4
			public const int list_produtos_pedido_produto_subheader = 2130968772;
			
			// aapt resource value: 0x7f0400c5
			public const int list_produtos_pedido_subheader = 2130968773;
			
			// aapt resource value: 0x7f0400c6
			public const int list_situacao_ordem_servico = 2130968774;
			
			// aapt resource value: 0x7f0400c7
			public const int list_tabela_preco = 2130968775;
			
			// aapt resource value: 0x7f0400c8
			public const int list_tabela_preco_produto = 2130968776;
			
			// aapt resource value: 0x7f0400c9
			public const int list_tipo_documento = 2130968777;
			
			// aapt resource value: 0x7f0400ca
			public const int list_tipo_documento_dropdown = 2130968778;
			
			// aapt resource value: 0x7f0400cb
			public const int list_tipo_movimento = 2130968779;
			
			// aapt resource value: 0x7f0400cc
			public const int list_tipo_movimento_dropdown = 2130968780;
			
			// aapt resource value: 0x7f0400cd
			public const int list_veiculo = 2130968781;
			
			// aapt resource value: 0x7f0400ce
			public const int list_visita = 2130968782;
			
			// aapt resource value: 0x7f0400cf
			public const int loading = 2130968783;
			
			// aapt resource value: 0x7f0400d0
			public const int loadingimage = 2130968784;
			
			// aapt resource value: 0x7f0400d1
			public const int loadingprogress = 2130968785;
			
			// aapt resource value: 0x7f0400d2
			public const int notification_action = 2130968786;
			
			// aapt resource value: 0x7f0400d3
			public const int notification_action_tombstone = 2130968787;
			
			// aapt resource value: 0x7f0400d4
			public const int notification_media_action = 2130968788;
			
			// aapt resource value: 0x7f0400d5
			public const int notification_media_cancel_action = 2130968789;
			
			// aapt resource value: 0x7f0400d6
			public const int notification_template_big_media = 2130968790;
			
			// aapt resource value: 0x7f0400d7
			public const int notification_template_big_media_custom = 2130968791;
			
			// aapt resource value: 0x7f0400d8
			public const int notification_template_big_media_narrow = 2130968792;
			
			// aapt resource value: 0x7f0400d9
			public const int notification_template_big_media_narrow_custom = 2130968793;
			
			// aapt resource value: 0x7f0400da
			public const int notification_template_custom_big = 2130968794;
			
			// aapt resource value: 0x7f0400db
			public const int notification_template_icon_group = 2130968795;
			
			// aapt resource value: 0x7f0400dc
			public const int notification_template_lines_media = 2130968796;
			
			// aapt resource value: 0x7f0400dd
			public const int notification_template_media = 2130968797;
			
			// aapt resource value: 0x7f0400de
			public const int notification_template_media_custom = 2130968798;
			
			// aapt resource value: 0x7f0400df
			public const int notification_template_part_chronometer = 2130968799;
			
			// aapt resource value: 0x7f0400e0
			public const int notification_template_part_time = 2130968800;
			
			// aapt resource value: 0x7f0400e1
			public const int select_dialog_item_material = 2130968801;
			
			// aapt resource value: 0x7f0400e2
			public const int select_dialog_multichoice_material = 2130968802;
			
			// aapt resource value: 0x7f0400e3
			public const int select_dialog_singlechoice_material = 2130968803;
			
			// aapt resource value: 0x7f0400e4
			public const int SplashScreen = 2130968804;
			
			// aapt resource value: 0x7f0400e5
			public const int support_simple_spinner_dropdown_item = 2130968805;
			
			// aapt resource value: 0x7f0400e6
			public const int toolbar_actionbar = 2130968806;
			
			// aapt resource value: 0x7f0400e7
			public const int toolbar_actionbar_cidade = 2130968807;
			
			// aapt resource value: 0x7f0400e8
			public const int toolbar_actionbar_comissao = 2130968808;
			
			// aapt resource value: 0x7f0400e9
			public const int toolbar_actionbar_contagem_estoque = 2130968809;
			
			// aapt resource value: 0x7f0400ea
			public const int toolbar_actionbar_mov_contas = 2130968810;
			
			// aapt resource value: 0x7f0400eb
			public const int toolbar_actionbar_nfe_nfce = 2130968811;
			
			// aapt resource value: 0x7f0400ec
			public const int toolbar_actionbar_ordem_servico = 2130968812;
			
			// aapt resource value: 0x7f0400ed
			public const int toolbar_actionbar_pedido = 2130968813;
			
			// aapt resource value: 0x7f0400ee
			public const int toolbar_actionbar_pedido_interno = 2130968814;
			
			// aapt resource value: 0x7f0400ef
			public const int toolbar_actionbar_pessoa = 2130968815;
			
			// aapt resource value: 0x7f0400f0
			public const int toolbar_actionbar_produto = 2130968816;
			
			// aapt resource value: 0x7f0400f1
			public const int toolbar_actionbar_rel_produtos_pedido = 2130968817;
			
			// aapt resource value: 0x7f0400f2
			public const int toolbar_actionbar_veiculo = 2130968818;
			
			// aapt resource value: 0x7f0400f3
			public const int toolbar_actionbar_visita = 2130968819;
			
			// aapt resource value: 0x7f0400f4
			public const int tooltip = 2130968820;
			
			// aapt resource value: 0x7f0400f5
			public const int AdicionarDetalheOrdemServicoFragment = 2130968821;
			
			// aapt resource value: 0x7f0400f6
			public const int ConfigurarPosView = 2130968822;
			
			// aapt resource value: 0x7f0400f7
			public const int ContagemEstoqueFragment = 2130968823;
			
			// aapt resource value: 0x7f0400f8
			public const int CoposView = 2130968824;
			
			// aapt resource value: 0x7f0400f9
			public const int DeletarPedidoPosView = 2130968825;
			
			// aapt resource value: 0x7f0400fa
			public const int EditTextPedidoView = 2130968826;
			
			// aapt resource value: 0x7f0400fb
			public const int FormaPagamentoListFragment = 2130968827;
			
			// aapt resource value: 0x7f0400fc
			public const int FragCondicaoList = 2130968828;
			
			// aapt resource value: 0x7f0400fd
			public const int FragFuncionario = 2130968829;
			
			// aapt resource value: 0x7f0400fe
			public const int FragFuncionarioList = 2130968830;
			
			// aapt resource value: 0x7f0400ff
			public const int FragGrupoProdutoList = 2130968831;
			
			// aapt resource value: 0x7f040100
			public const int FragImagemGrupo = 2130968832;
			
			// aapt resource value: 0x7f040101
			public const int FragItensPedidoPdv = 2130968833;
			
			// aapt resource value: 0x7f040102
			public const int FragLeitorBarras = 2130968834;
			
			// aapt resource value: 0x7f040103
			public const int FragPedidoInternoTabs = 2130968835;
			
			// aapt resource value: 0x7f040104
			public const int FragPedidoPagerPdv = 2130968836;
			
			// aapt resource value: 0x7f040105
			public const int FragPedidoPdv = 2130968837;
			
			// aapt resource value: 0x7f040106
			public const int FragTabelaPrecoList = 2130968838;
			
			// aapt resource value: 0x7f040107
			public const int FragUltimasVendas = 2130968839;
			
			// aapt resource value: 0x7f040108
			public const int GrupoPessoaListFragment = 2130968840;
			
			// aapt resource value: 0x7f040109
			public const int ImagensOrdemServicoView = 2130968841;
			
			// aapt resource value: 0x7f04010a
			public const int InscricaoEstadualListView = 2130968842;
			
			// aapt resource value: 0x7f04010b
			public const int InutilizarFaixaFragment = 2130968843;
			
			// aapt resource value: 0x7f04010c
			public const int ItensDetalheOrdemServicoView = 2130968844;
			
			// aapt resource value: 0x7f04010d
			public const int ItensOrdemServicoView = 2130968845;
			
			// aapt resource value: 0x7f04010e
			public const int ListaPosView = 2130968846;
			
			// aapt resource value: 0x7f04010f
			public const int MovContasListFragment = 2130968847;
			
			// aapt resource value: 0x7f040110
			public const int OrdemServicoListFragment = 2130968848;
			
			// aapt resource value: 0x7f040111
			public const int OrdemServicoPagerFragment = 2130968849;
			
			// aapt resource value: 0x7f040112
			public const int OrdemServicoSituacaoListFragment = 2130968850;
			
			// aapt resource value: 0x7f040113
			public const int OrdemServicoView = 2130968851;
			
			// aapt resource value: 0x7f040114
			public const int PagamentoPosView = 2130968852;
			
			// aapt resource value: 0x7f040115
			public const int PosControleListView = 2130968853;
			
			// aapt resource value: 0x7f040116
			public const int PosControleView = 2130968854;
			
			// aapt resource value: 0x7f040117
			public const int ProdutoSugeridoView = 2130968855;
			
			// aapt resource value: 0x7f040118
			public const int RefNfeView = 2130968856;
			
			// aapt resource value: 0x7f040119
			public const int SettingsPage = 2130968857;
			
			// aapt resource value: 0x7f04011a
			public const int SettingsView = 2130968858;
			
			// aapt resource value: 0x7f04011b
			public const int UltimoPedidoView = 2130968859;
			
			// aapt resource value: 0x7f04011c
			public const int cell_produto = 2130968860;
			
			// aapt resource value: 0x7f04011d
			public const int cell_produtocomimagem = 2130968861;
			
			// aapt resource value: 0x7f04011e
			public const int cell_produtolista = 2130968862;
			
			// aapt resource value: 0x7f04011f
			public const int cell_produtolistahorizontal = 2130968863;
			
			// aapt resource value: 0x7f040120
			public const int cell_produtolmagemhorizontal = 2130968864;
			
			// aapt resource value: 0x7f040121
			public const int fragment_emitir_nfe = 2130968865;
			
			// aapt resource value: 0x7f040122
			public const int fragment_itempedidonfe = 2130968866;
			
			// aapt resource value: 0x7f040123
			public const int fragment_itens_pedidointerno = 2130968867;
			
			// aapt resource value: 0x7f040124
			public const int fragment_itenspedido = 2130968868;
			
			// aapt resource value: 0x7f040125
			public const int fragment_listamovimentocontasemaberto = 2130968869;
			
			// aapt resource value: 0x7f040126
			public const int fragment_listanfe = 2130968870;
			
			// aapt resource value: 0x7f040127
			public const int fragment_listapdv = 2130968871;
			
			// aapt resource value: 0x7f040128
			public const int fragment_listaproduto_ordemservico = 2130968872;
			
			// aapt resource value: 0x7f040129
			public const int fragment_listatipomovimento = 2130968873;
			
			// aapt resource value: 0x7f04012a
			public const int fragment_pedido_list = 2130968874;
			
			// aapt resource value: 0x7f04012b
			public const int fragment_pedido_pager = 2130968875;
			
			// aapt resource value: 0x7f04012c
			public const int fragment_pedidointerno = 2130968876;
			
			// aapt resource value: 0x7f04012d
			public const int fragment_pedidointerno_list = 2130968877;
			
			// aapt resource value: 0x7f04012e
			public const int fragment_pedidointerno_pager = 2130968878;
			
			// aapt resource value: 0x7f04012f
			public const int fragment_pedidonfe = 2130968879;
			
			// aapt resource value: 0x7f040130
			public const int fragment_pessoa_list = 2130968880;
			
			// aapt resource value: 0x7f040131
			public const int fragment_relprodutopedido_list = 2130968881;
			
			// aapt resource value: 0x7f040132
			public const int fragment_tabelapreco_produto = 2130968882;
			
			// aapt resource value: 0x7f040133
			public const int fragment_titles_pedido_interno = 2130968883;
			
			// aapt resource value: 0x7f040134
			public const int fragment_veiculopessoa = 2130968884;
			
			// aapt resource value: 0x7f040135
			public const int fragment_visitaobs = 2130968885;
			
			// aapt resource value: 0x7f040136
			public const int fragment_volumesnfe = 2130968886;
			
			// aapt resource value: 0x7f040137
			public const int item_produto_image = 2130968887;
			
			// aapt resource value: 0x7f040138
			public const int item_produto_image_horizontal = 2130968888;
			
			// aapt resource value: 0x7f040139
			public const int item_produto_list = 2130968889;
			
			// aapt resource value: 0x7f04013a
			public const int layout_novapos = 2130968890;
			
			// aapt resource value: 0x7f04013b
			public const int produto_list_adicao_pedido_interno_fragment = 2130968891;
			
			// aapt resource value: 0x7f04013c
			public const int produto_list_fragment = 2130968892;
			
			// aapt resource value: 0x7f04013d
			public const int spinner_categoria = 2130968893;
			
			// aapt resource value: 0x7f04013e
			public const int spinner_categoria_drop = 2130968894;
			
			// aapt resource value: 0x7f04013f
			public const int spinner_custom_layout = 2130968895;
			
			// aapt resource value: 0x7f040140
			public const int spinner_dropdown_item = 2130968896;
			
			// aapt resource value: 0x7f040141
			public const int spinner_dropdown_layout = 2130968897;
			
			// aapt resource value: 0x7f040142
			public const int subgrupoproduto_list_fragment = 2130968898;
			
			// aapt resource value: 0x7f040143
			public const int veiculo_fragment = 2130968899;
			
			// aapt resource value: 0x7f040144
			public const int veiculo_list_fragment = 2130968900;
			
			// aapt resource value: 0x7f040145
			public const int visita_list_fragment = 2130968901;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Menu
		{
			
			// aapt resource value: 0x7f0f0000
			public const int navigation_drawer = 2131689472;
			
			// aapt resource value: 0x7f0f0001
			public const int atualizar_menu = 2131689473;
			
			// aapt resource value: 0x7f0f0002
			public const int edit_save_menu = 2131689474;
			
			// aapt resource value: 0x7f0f0003
			public const int main = 2131689475;
			
			// aapt resource value: 0x7f0f0004
			public const int menu_listaproduto = 2131689476;
			
			// aapt resource value: 0x7f0f0005
			public const int menu_pedidonfe = 2131689477;
			
			// aapt resource value: 0x7f0f0006
			public const int ordem_servico_menu = 2131689478;
			
			// aapt resource value: 0x7f0f0007
			public const int pedido = 2131689479;
			
			// aapt resource value: 0x7f0f0008
			public const int pedido_pager = 2131689480;
			
			// aapt resource value: 0x7f0f0009
			public const int pedidointerno_list = 2131689481;
			
			// aapt resource value: 0x7f0f000a
			public const int produto_adicao_pedido_interno_menu = 2131689482;
			
			// aapt resource value: 0x7f0f000b
			public const int produto_list_menu = 2131689483;
			
			// aapt resource value: 0x7f0f000c
			public const int relprodutopedido_menu = 2131689484;
			
			// aapt resource value: 0x7f0f000d
			public const int top_navigation_menu = 2131689485;
			
			// aapt resource value: 0x7f0f000e
			public const int visita_menu = 2131689486;
			
			static Menu()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu()
			{
			}
		}
		
		public partial class Mipmap
		{
			
			// aapt resource value: 0x7f030000
			public const int add_circle_white = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int add_white = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int arrow_drop_down_white = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int backup_white = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int barcode_white = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int baseline_add_location_white = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int baseline_filter_list_white = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int baseline_map_white = 2130903047;
			
			// aapt resource value: 0x7f030008
			public const int baseline_playlist_add_white = 2130903048;
			
			// aapt resource value: 0x7f030009
			public const int camera_white = 2130903049;
			
			// aapt resource value: 0x7f03000a
			public const int cancel_white = 2130903050;
			
			// aapt resource value: 0x7f03000b
			public const int close_white = 2130903051;
			
			// aapt resource value: 0x7f03000c
			public const int cloud_download = 2130903052;
			
			// aapt resource value: 0x7f03000d
			public const int copy_all_white = 2130903053;
			
			// aapt resource value: 0x7f03000e
			public const int delete_white = 2130903054;
			
			// aapt resource value: 0x7f03000f
			public const int done_all_white = 2130903055;
			
			// aapt resource value: 0x7f030010
			public const int done_white = 2130903056;
			
			// aapt resource value: 0x7f030011
			public const int edit_white = 2130903057;
			
			// aapt resource value: 0x7f030012
			public const int Icon = 2130903058;
			
			// aapt resource value: 0x7f030013
			public const int location_off = 2130903059;
			
			// aapt resource value: 0x7f030014
			public const int location_off_24 = 2130903060;
			
			// aapt resource value: 0x7f030015
			public const int location_on = 2130903061;
			
			// aapt resource value: 0x7f030016
			public const int lock_open_white = 2130903062;
			
			// aapt resource value: 0x7f030017
			public const int logo_notifica = 2130903063;
			
			// aapt resource value: 0x7f030018
			public const int notes_white = 2130903064;
			
			// aapt resource value: 0x7f030019
			public const int pdf_white = 2130903065;
			
			// aapt resource value: 0x7f03001a
			public const int print_white = 2130903066;
			
			// aapt resource value: 0x7f03001b
			public const int refresh = 2130903067;
			
			// aapt resource value: 0x7f03001c
			public const int restore_white = 2130903068;
			
			// aapt resource value: 0x7f03001d
			public const int save_white = 2130903069;
			
			// aapt resource value: 0x7f03001e
			public const int search_white = 2130903070;
			
			// aapt resource value: 0x7f03001f
			public const int send_cancel_white = 2130903071;
			
			// aapt resource value: 0x7f030020
			public const int send_white = 2130903072;
			
			// aapt resource value: 0x7f030021
			public const int settings_backup_restore_white = 2130903073;
			
			// aapt resource value: 0x7f030022
			public const int settings_white = 2130903074;
			
			// aapt resource value: 0x7f030023
			public const int star_rate = 2130903075;
			
			// aapt resource value: 0x7f030024
			public const int stock_white = 2130903076;
			
			// aapt resource value: 0x7f030025
			public const int system_update = 2130903077;
			
			// aapt resource value: 0x7f030026
			public const int view_carousel_white = 2130903078;
			
			// aapt resource value: 0x7f030027
			public const int view_list_white = 2130903079;
			
			// aapt resource value: 0x7f030028
			public const int warning_white = 2130903080;
			
			// aapt resource value: 0x7f030029
			public const int where_to_vote = 2130903081;
			
			// aapt resource value: 0x7f03002a
			public const int wine_bar_white = 2130903082;
			
			static Mipmap()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap()
			{
			}
		}
		
		public partial class String
		{
			
			// aapt resource value: 0x7f080012
			public const int abc_action_bar_home_description = 2131230738;
			
			// aapt resource value: 0x7f080013
			public const int abc_action_bar_up_description = 2131230739;
			
			// aapt resource value: 0x7f080014
			public const int abc_action_menu_overflow_description = 2131230740;
			
			// aapt resource value: 0x7f080015
			public const int abc_action_mode_done = 2131230741;
			
			// aapt resource value: 0x7f080016
			public const int abc_activity_chooser_view_see_all = 2131230742;
			
			// aapt resource value: 0x7f080017
			public const int abc_activitychooserview_choose_application = 2131230743;
			
			// aapt resource value: 0x7f080018
			public const int abc_capital_off = 2131230744;
			
			// aapt resource value: 0x7f080019
			public const int abc_capital_on = 2131230745;
			
			// aapt resource value: 0x7f080024
			public const int abc_font_family_body_1_material = 2131230756;
			
			// aapt resource value: 0x7f080025
			public const int abc_font_family_body_2_material = 2131230757;
			
			// aapt resource value: 0x7f080026
			public const int abc_font_family_button_material = 2131230758;
			
			// aapt resource value: 0x7f080027
			public const int abc_font_family_caption_material = 2131230759;
			
			// aapt resource value: 0x7f080028
			public const int abc_font_family_display_1_material = 2131230760;
			
			// aapt resource value: 0x7f080029
			public const int abc_font_family_display_2_material = 2131230761;
			
			// aapt resource value: 0x7f08002a
			public const int abc_font_family_display_3_material = 2131230762;
			
			// aapt resource value: 0x7f08002b
			public const int abc_font_family_display_4_material = 2131230763;
			
			// aapt resource value: 0x7f08002c
			public const int abc_font_family_headline_material = 2131230764;
			
			// aapt resource value: 0x7f08002d
			public const int abc_font_family_menu_material = 2131230765;
			
			// aapt resource value: 0x7f08002e
			public const int abc_font_family_subhead_material = 2131230766;
			
			// aapt resource value: 0x7f08002f
			public const int abc_font_family_title_material = 2131230767;
			
			// aapt resource value: 0x7f08001a
			public const int abc_search_hint = 2131230746;
			
			// aapt resource value: 0x7f08001b
			public const int abc_searchview_description_clear = 2131230747;
			
			// aapt resource value: 0x7f08001c
			public const int abc_searchview_description_query = 2131230748;
			
			// aapt resource value: 0x7f08001d
			public const int abc_searchview_description_search = 2131230749;
			
			// aapt resource value: 0x7f08001e
			public const int abc_searchview_description_submit = 2131230750;
			
			// aapt resource value: 0x7f08001f
			public const int abc_searchview_description_voice = 2131230751;
			
			// aapt resource value: 0x7f080020
			public const int abc_shareactionprovider_share_with = 2131230752;
			
			// aapt resource value: 0x7f080021
			public const int abc_shareactionprovider_share_with_application = 2131230753;
			
			// aapt resource value: 0x7f080022
			public const int abc_toolbar_collapse_description = 2131230754;
			
			// aapt resource value: 0x7f080023
			public const int search_menu_title = 2131230755;
			
			// aapt resource value: 0x7f080030
			public const int appbar_scrolling_view_behavior = 2131230768;
			
			// aapt resource value: 0x7f080031
			public const int bottom_sheet_behavior = 2131230769;
			
			// aapt resource value: 0x7f080032
			public const int character_counter_pattern = 2131230770;
			
			// aapt resource value: 0x7f080002
			public const int common_google_play_services_enable_button = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int common_google_play_services_enable_text = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int common_google_play_services_enable_title = 2131230724;
			
			// aapt resource value: 0x7f080005
			public const int common_google_play_services_install_button = 2131230725;
			
			// aapt resource value: 0x7f080006
			public const int common_google_play_services_install_text = 2131230726;
			
			// aapt resource value: 0x7f080007
			public const int common_google_play_services_install_title = 2131230727;
			
			// aapt resource value: 0x7f080008
			public const int common_google_play_services_notification_ticker = 2131230728;
			
			// aapt resource value: 0x7f080001
			public const int common_google_play_services_unknown_issue = 2131230721;
			
			// aapt resource value: 0x7f080009
			public const int common_google_play_services_unsupported_text = 2131230729;
			
			// aapt resource value: 0x7f08000a
			public const int common_google_play_services_update_button = 2131230730;
			
			// aapt resource value: 0x7f08000b
			public const int common_google_play_services_update_text = 2131230731;
			
			// aapt resource value: 0x7f08000c
			public const int common_google_play_services_update_title = 2131230732;
			
			// aapt resource value: 0x7f08000d
			public const int common_google_play_services_updating_text = 2131230733;
			
			// aapt resource value: 0x7f08000e
			public const int common_google_play_services_wear_update_text = 2131230734;
			
			// aapt resource value: 0x7f08000f
			public const int common_open_on_phone = 2131230735;
			
			// aapt resource value: 0x7f080010
			public const int common_signin_button_text = 2131230736;
			
			// aapt resource value: 0x7f080011
			public const int common_signin_button_text_long = 2131230737;
			
			// aapt resource value: 0x7f080000
			public const int library_name = 2131230720;
			
			// aapt resource value: 0x7f080033
			public const int password_toggle_content_description = 2131230771;
			
			// aapt resource value: 0x7f080034
			public const int path_password_eye = 2131230772;
			
			// aapt resource value: 0x7f080035
			public const int path_password_eye_mask_strike_through = 2131230773;
			
			// aapt resource value: 0x7f080036
			public const int path_password_eye_mask_visible = 2131230774;
			
			// aapt resource value: 0x7f080037
			public const int path_password_strike_through = 2131230775;
			
			// aapt resource value: 0x7f080038
			public const int status_bar_notification_info_overflow = 2131230776;
			
			// aapt resource value: 0x7f08003a
			public const int ApplicationName = 2131230778;
			
			// aapt resource value: 0x7f080039
			public const int Hello = 2131230777;
			
			// aapt resource value: 0x7f08003d
			public const int app_name = 2131230781;
			
			// aapt resource value: 0x7f08003f
			public const int drawer_close = 2131230783;
			
			// aapt resource value: 0x7f08003e
			public const int drawer_open = 2131230782;
			
			// aapt resource value: 0x7f08003b
			public const int fab_scroll_shrink_grow_autohide_behavior = 2131230779;
			
			// aapt resource value: 0x7f08003c
			public const int view_scroll_translation_autohide_behavior = 2131230780;
			
			// aapt resource value: 0x7f080040
			public const int modalidade_prompt = 2131230784;
			
			// aapt resource value: 0x7f080041
			public const int volume = 2131230785;
			
			// aapt resource value: 0x7f080042
			public const int tipo_documento_prompt = 2131230786;
			
			// aapt resource value: 0x7f080043
			public const int tipo_movimento_prompt = 2131230787;
			
			// aapt resource value: 0x7f080044
			public const int documentos_ref = 2131230788;
			
			// aapt resource value: 0x7f080045
			public const int categoria_empresa_prompt = 2131230789;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public const int baseline_filter_list_white_48 = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int baseline_filter_none_white_48 = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int baseline_view_carousel_white_48 = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int baseline_view_list_white_48 = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int frame_00 = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int frame_01 = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int frame_02 = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int frame_03 = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int frame_04 = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int frame_05 = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int frame_06 = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int frame_07 = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int frame_08 = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int frame_09 = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int frame_10 = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int frame_11 = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int frame_12 = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int frame_13 = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int frame_14 = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int frame_15 = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int frame_16 = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int frame_17 = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int frame_18 = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int frame_19 = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int frame_20 = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int frame_21 = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int frame_22 = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int frame_23 = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int frame_24 = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int frame_25 = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int frame_26 = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int frame_27 = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int frame_28 = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int frame_29 = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int gerar_xml_movimento = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int ic_action_grid_view = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int ic_action_list_view = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int ic_action_send = 2130837541;
			
			// aapt resource value: 0x7f020026
			public const int ic_action_send_warn = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int ic_menu_send = 2130837543;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
	}
}

#pragma warning restore 1591
